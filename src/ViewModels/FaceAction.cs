/*
 * Actions on a face; Undefined is -1, so default(FaceAction) is Removed (0), not Undefined.
 */
using System.Windows;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public enum FaceAction
    {
        Undefined = -1,
        Removed = 0,
        Confirmed = 1,
        Canceled = 2,
        Moved = 3,
        Ignored = 4
    }
}
