using System.Diagnostics.CodeAnalysis;
using MediaHub.Common.Logging;
using MediaHubData;
using Ellemex.Library.Data;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Helper.SqlBuilding;
using Elnolin.Sdk.Infrastructure.DataProvider;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public enum UpdateQueryMode
    {
        Default = 0,
        Force = 1,
    }
}
