using System.Diagnostics.CodeAnalysis;
using System.Windows;
using MediaHub.Common.Logging;
using MediaHubData;
using Microsoft.Practices.Unity;
using Ellemex.Library.Extensions;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Infrastructure.DataProvider;
using Elnolin.Sdk.Resources;
using Elnolin.Sdk.Utility;
using Elnolin.Sdk.ViewModels;
using MediaPath = MediaHubData.MediaPath;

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
