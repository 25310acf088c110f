using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Windows;
using MediaHub.Common.Logging;
using MediaHubLib.Events;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Infrastructure.DataProvider;
using Elnolin.Sdk.Resources;
using Elnolin.Sdk.Utility;
using EventType = MediaHubLib.Events.EventType;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
    public enum FacePersonGroupingKind
    {
        NamedPerson,
        UnnamedPerson
    }
}
