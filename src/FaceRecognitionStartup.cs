using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace Elnolin.Plugins.FaceRecognition
{
    /// <summary>
    /// Created by the host with the observers of its main view model at start-up: starts the background
    /// face detection unless it is disabled, and shuts it down when the application exits.
    /// </summary>
    [Export("Core.MainViewModel.Observer", typeof(Object))]
    public sealed class FaceRecognitionStartup
    {
        /// <summary>
        /// Runs once when the host builds its main view model observers. Detection starts only when
        /// automatic detection is not disabled.
        /// </summary>
        public FaceRecognitionStartup()
        {
            if (!FaceRecognitionController.Instance.IsDisableAutoDetection)
            {
                FaceRecognitionController.Instance.Initialize();
            }

            // Shutdown is attached even when Initialize was skipped, so the controller's Shutdown
            // has to cope with never having been started.
            Application.Current.Exit += (sender, e) => FaceRecognitionController.Instance.Shutdown();
        }
    }
}
