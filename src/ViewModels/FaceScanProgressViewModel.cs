/*
 * Keeps one shared state of the face scan, whether it runs and the text to show, and raises a
 * property change on each update so bindings follow it.
 */
using System.Globalization;
using Elnolin.Plugin.FaceScannerLib;
using Elnolin.Plugins.FaceRecognition.Resources;
using Elnolin.Sdk.ViewModels;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>The state of the background face scan, for the host's progress display.</summary>
    public class FaceScanProgressViewModel : ViewModelBase
    {
        private static readonly FaceScanProgressViewModel instance = new FaceScanProgressViewModel();
        private bool isScanning;
        private string progressText;

        public static FaceScanProgressViewModel Instance
        {
            get { return instance; }
        }

        public bool IsScanning
        {
            get { return isScanning; }
            private set
            {
                isScanning = value;
                ReportPropertyChanged("IsScanning");
            }
        }

        public string ProgressText
        {
            get { return progressText; }
            private set
            {
                progressText = value;
                ReportPropertyChanged("ProgressText");
            }
        }

        public void StartStop(bool isStarted)
        {
            IsScanning = isStarted;
            // Starting shows the plain scanning text; stopping clears the text to null.
            ProgressText = isStarted ? Strings.IDS_PLUGIN_FACES_SCANNING : null;
        }

        public void UpdateProgress(FaceDetectProgressChangedEventArgs e)
        {
            // The format gets the processed count as argument 0 and the total as argument 1, such
            // as 40 and 120; IsScanning is left as it is.
            ProgressText = string.Format(CultureInfo.CurrentCulture, Strings.IDS_PLUGIN_FACES_INDEXING_PROGRESS_DETAIL, e.ProcessedCount, e.TotalCount);
        }
    }
}
