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
    }
}
