/*
 * Two-valued kind separating named from unnamed persons; NamedPerson is 0 and so is the default
 * value.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Windows;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Resources;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
    public enum FacePersonGroupingKind
    {
        NamedPerson,
        UnnamedPerson
    }
}
