// Stand-in for the host's common settings.
namespace Elnolin.Sdk.Properties
{
    public sealed class CommonSettings
    {
        private static readonly CommonSettings instance = new CommonSettings();

        public static CommonSettings Instance
        {
            get { return instance; }
        }

        /// <summary>The least matching score at which a face counts as the same person.</summary>
        public double MinConfirmedScore { get; } = 0.8;

        /// <summary>The least matching score at which a face is suggested for a person.</summary>
        public double MinMatchedScore { get; } = 0.5;

        /// <summary>The pixel count from which a face image is loaded scaled down.</summary>
        public int OversizedFaceImageSize { get; } = 256 * 256;

        /// <summary>The height a scaled-down face image is loaded at.</summary>
        public int StandardFaceImageHeight { get; } = 256;

        public bool IsFaceInstructionDisplayed { get; set; }

        /// <summary>Keeps the settings; the stand-in keeps them for the session.</summary>
        public void Save()
        {
        }
    }
}
