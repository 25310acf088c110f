using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using MediaHub.Common.Logging;
using MediaHubData;
using MediaHubLib.Events;
using Microsoft.Practices.Unity;
using Ellemex.Library.Data;
using Ellemex.Library.Extensions;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Helper.SqlBuilding;
using Elnolin.Sdk.Infrastructure.DataProvider;
using Elnolin.Sdk.Resources;
using Elnolin.Sdk.Utility;
using Elnolin.Sdk.ViewModels;
using MediaPath = MediaHubData.MediaPath;
using FaceData = FaceScanner.Shared.Data.FaceData;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    [Flags]
    internal enum ThumbnailFlags
    {
        Dirty = 0x0,
        UpdateSmall = 0x1,
        UpdateNormal = 0x2
    }
}
