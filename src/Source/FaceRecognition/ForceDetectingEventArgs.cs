using System;

namespace Elnolin.Plugins.FaceRecognition
{
    public class ForceDetectingEventArgs : EventArgs
    {
        public Int64 PhotoKey { get; set; }
        public ForceDetectingState State { get; set; }
    }
}
