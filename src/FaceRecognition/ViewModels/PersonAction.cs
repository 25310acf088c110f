using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Infrastructure.DataProvider;
using Elnolin.Sdk.Resources;
using Elnolin.Sdk.Utility;
using Elnolin.Sdk.ViewModels;
using Constants = FaceScanner.Shared.Helpers.Constants;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public enum PersonAction
    {
        Undefined = -1,
        Rename = 0,
        Removed = 1
    }
}
