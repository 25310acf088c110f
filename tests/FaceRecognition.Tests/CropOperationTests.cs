/*
 * Checks that CropImageFromSource reads the Rect as fractions of the photo. On a 100×50 photo,
 * (0.5, 0, 0.5, 1) spans x 50 to 100 and y 0 to 50, so the result must be a 50×50 JPEG.
 */
using System.Drawing;
using System.IO;
using System.Windows;
using Elnolin.Plugins.FaceRecognition.Helpers;
using Xunit;

namespace FaceRecognition.Tests
{
    public class CropOperationTests
    {
        [Fact]
        public void CropsTheNormalizedAreaOfThePhotoAsJpeg()
        {
            var photo = Library.AddPhoto(100, 50);
            using (var output = new MemoryStream())
            {
                CropOperation.CropImageFromSource(photo.Uri.LocalPath, new Rect(0.5, 0, 0.5, 1), output);

                output.Seek(0, SeekOrigin.Begin);
                using (var face = new Bitmap(output))
                {
                    Assert.Equal(new System.Drawing.Size(50, 50), face.Size);
                    Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, face.RawFormat);
                }
            }
        }
    }
}
