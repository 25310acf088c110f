/*
 * Filter choices for face items; All, Confirmed and Suggested carry description resource keys,
 * while Undefined, at 0 and so the default value, carries none.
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
    public enum FaceItemFilterMode
    {
        Undefined,

        [LocalizableDescription("IDS_PLUGIN_FACES_ALL")]
        All,

        [LocalizableDescription("IDS_PLUGIN_FACES_CONFIRMED")]
        Confirmed,

        [LocalizableDescription("IDS_PLUGIN_FACES_SUGGESTED")]
        Suggested
    }
}
