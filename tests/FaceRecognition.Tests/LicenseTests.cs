/*
 * Checks that face recognition reports no licence, both through the explicit check call and
 * through the licensed property.
 */
using Elnolin.Plugins.FaceRecognition.Helpers;
using Xunit;

namespace FaceRecognition.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void FaceRecognitionIsNotLicensed()
        {
            Assert.False(FaceLicenseHelper.CheckFaceRecognitionLicense());
            Assert.False(FaceLicenseHelper.IsFaceRecognitionLicensed);
        }
    }
}
