using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Microsoft.Practices.Unity;
using Ellemex.Library.Data;
using Ellemex.Library.Extensions;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Helper.SqlBuilding;
using Elnolin.Sdk.Infrastructure.DataProvider;
using Elnolin.Sdk.Resources;
using Elnolin.Sdk.Utility;
using Elnolin.Sdk.ViewModels;
using MediaPath = MediaHubData.MediaPath;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public enum UnnamedFaceState
    {
        Undefined = -1,
        Suggested = 0,
        Confirmed = 1
    }
}
