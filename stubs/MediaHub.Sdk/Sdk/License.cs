// Stand-in for the host's licence check: it always refuses, and nothing can make it grant a limitation.
namespace Nero.License
{
    public enum LicenseLimitationId
    {
        FaceRecognition,
    }

    public enum GetLimitation_Flag
    {
        None = 0,
    }

    public static class LicenseHelper
    {
        public static bool GetLimitation(LicenseLimitationId limitation, GetLimitation_Flag flag)
        {
            return false;
        }
    }
}
