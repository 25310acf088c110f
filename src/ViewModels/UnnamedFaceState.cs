/*
 * State of an unnamed face; Undefined is -1, so default(UnnamedFaceState) is Suggested (0), not
 * Undefined.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Nero.Library.Extensions;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Resources;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public enum UnnamedFaceState
    {
        Undefined = -1,
        Suggested = 0,
        Confirmed = 1
    }
}
