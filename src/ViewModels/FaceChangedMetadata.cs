/*
 * Plain data holder that pairs one face with its kind, its person, the file it was found in, the
 * face it was matched against and that match's score.
 */
using Nero.Framework.MediaLibrary;

namespace Elnolin.Plugins.FaceRecognition.ViewModels
{
    /// <summary>
    /// FaceModel with Metadata for given files
    /// </summary>
    public class FaceChangedMetadata
    {
        public long FaceKey { get; set; }
        public FaceState FaceKind { get; set; }// MediaLibrary Enum 

        public long PersonKey { get; set; }
        public string PersonName { get; set; }

        public long FileKey { get; set; }
        public string FaceGuid { get; set; }

        public long MatchedFaceKey { get; set; }
        public double MatchingScore { get; set; }
    }
}
