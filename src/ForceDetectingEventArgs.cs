/*
 * Carries a force-detected photo's key and its state to ForceDetectingStateChanged handlers.
 */
using System;
using Elnolin.Plugins.FaceRecognition.Helpers;

namespace Elnolin.Plugins.FaceRecognition
{
    public class ForceDetectingEventArgs : EventArgs
    {
        public Int64 PhotoKey { get; set; }
        public ForceDetectingState State { get; set; }
    }
}
