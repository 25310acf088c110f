/*
 * Grouping modes for face items. Undefined is 0 and the default value. The six modes from Person
 * to Recent carry description resource keys; FaceKind, FaceKey, PersonKey and UnnamedFaceState
 * carry none.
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
    public enum FaceItemGroupingMode
    {
        Undefined,

        [LocalizableDescription("IDS_NAME")]
        Person,

        [LocalizableDescription("IDS_PLUGIN_FACES_FOLDER")]
        Folder,

        [LocalizableDescription("IDS_PLUGIN_FACES_YEAR")]
        Year,

        [LocalizableDescription("IDS_PLUGIN_FACES_MONTH")]
        Month,

        [LocalizableDescription("IDS_DATE")]
        Day,

        [LocalizableDescription("IDS_PLUGIN_FACES_RECENT")]
        Recent,

        FaceKind,

        FaceKey,

        PersonKey,

        UnnamedFaceState
    }
}
