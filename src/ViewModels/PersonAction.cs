/*
 * Actions on a person; Undefined is -1, so default(PersonAction) is Rename (0), not Undefined.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Resources;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public enum PersonAction
    {
        Undefined = -1,
        Rename = 0,
        Removed = 1
    }
}
