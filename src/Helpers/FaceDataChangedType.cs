/*
 * Kinds of change to face and person data: three face-level changes, then confirmation, naming of
 * unnamed faces, and person add, modify, delete, rename and merge.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Plugins.FaceRecognition.ViewModels;
using Elnolin.Sdk;
using Elnolin.Sdk.Helper;
using Elnolin.Sdk.Resources;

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
