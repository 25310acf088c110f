/*
 * Query update mode, Default (0) or Force (1); an unset value reads as Default.
 */
using System.Diagnostics.CodeAnalysis;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public enum UpdateQueryMode
    {
        Default = 0,
        Force = 1,
    }
}
