using System.Diagnostics.CodeAnalysis;
using System.Windows;
using MediaHub.Common.Logging;
using MediaHubLib.Events;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Infrastructure.DataProvider;
using Elnolin.Sdk.Resources;
using EventType = MediaHubLib.Events.EventType;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
    public enum FaceDataChangedType
    {
        FaceReset,
        FaceModified,
        FaceDeleted,

        FaceConfirmed,
        UnnamedFaceNamed,
        PersonAdded,
        PersonModified,
        PersonDeleted,
        PersonRenamed,
        PersonMerged,
    }
}
