/*
 * Initialization states for the face scanner; Uninitialized is 0, the default value.
 */
using System.Diagnostics.CodeAnalysis;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
    public enum FaceScannerInitializeState
    {
        Uninitialized,
        Success,
        Processing,
        Failed
    }
}
