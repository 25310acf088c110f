/*
 * Plain data record that ties a face's key, location text and state to a person key, display text
 * and file key.
 */
namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    public class FaceFrame
    {
        public long FaceKey { get; set; }
        public string Location { get; set; }
        public int State { get; set; }

        public long PersonKey { get; set; }

        public string DisplayText { get; set; }

        public long FileKey { get; set; }
    }
}
