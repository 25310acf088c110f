using System.Diagnostics.CodeAnalysis;
using MediaHub.Common.Logging;
using MediaHubLib.Events;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Infrastructure.DataProvider;
using MediaFile = MediaHubData.MediaFile;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
    public enum FaceScannerInitializeState
    {
        Undefined,
        Success,
        Processing,
        Failed
    }
}
