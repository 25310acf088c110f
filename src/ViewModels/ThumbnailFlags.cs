/*
 * Thumbnail update flags; Dirty is 0, the empty set of bits, and UpdateSmall with UpdateNormal
 * combine to 0x3.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Nero.Library.Extensions;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Resources;
using Elnolin.Sdk.ViewModels;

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
