using System;

namespace Elnolin.Plugins.FaceRecognition
{  
    /// <summary>
    /// Event data for scanner state changes; any handler can overwrite IsStarted.
    /// </summary>
    public class FaceScannerStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is started.
        /// </summary>
        /// <value><c>true</c> if this instance is started; otherwise, <c>false</c>.</value>
        public Boolean IsStarted
        {
            get; 
            set;
        }
    }
}
