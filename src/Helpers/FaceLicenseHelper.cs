/*
 * Caches whether face recognition is licensed. The first read of IsFaceRecognitionLicensed queries
 * the licence helper once, and later reads reuse that answer until CheckFaceRecognitionLicense is
 * called again to refresh it.
 */
using Nero.License;
using Elnolin.Sdk.Helper;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
   public static class FaceLicenseHelper
   {
      #region Static Properties

      #region IsFaceRecognitionLicensed

      private static bool hasBeenChecked;
      private static bool isLicensed;

      public static bool IsFaceRecognitionLicensed
      {
         get
         {
            if (!hasBeenChecked)
            {
               CheckFaceRecognitionLicense();
            }

            return isLicensed;
         }
      }

      #endregion

      #endregion

      #region Static Methods

      #region CheckFaceRecognitionLicense

      public static bool CheckFaceRecognitionLicense()
      {
         // Marked as checked before the query runs, so the property never queries again, even when
         // the answer was false.
         hasBeenChecked = true;
         isLicensed = LicenseHelper.GetLimitation(LicenseLimitationId.FaceRecognition, (GetLimitation_Flag)1);

         return isLicensed;
      }

      #endregion

      #endregion
   }
}
