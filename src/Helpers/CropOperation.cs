/*
 * Crops images using a rectangle given as fractions of the image size, not pixels. CreateOperation
 * converts those fractions into a pixel rectangle for whichever image the crop is applied to.
 * CropImageFromSource opens a file, applies one crop and writes the result as JPEG to a stream the
 * caller provides. Equality and hashing depend only on the rectangle, so two crops of the same
 * area compare equal.
 */
using System;
using System.IO;
using System.Windows;
using ImageProcessLib;
using Nero.Framework.SmmBasics;
using Nero.Library;

namespace Elnolin.Plugins.FaceRecognition.Helpers
{
    [Serializable]
    class CropOperation : ImageEditOperation
    {
        private Rect normalizedRect;

        public CropOperation(Rect normalizedRect)
        {
            this.normalizedRect = normalizedRect;
        }

        protected override INMImageOperation CreateOperation(INMImageManager image)
        {
            if (image == null) throw new ArgumentNullException("image");

            INMImageOperationCrop operation = (INMImageOperationCrop)OperationFactory.CreateOperation(
                "Image.Operation.Crop.{075A12DF-4B8A-40d8-B18F-C444A12E3F5E}");

            // Example: Left 0.25 on an image 800 pixels wide gives left 200. The int cast
            // truncates, so 0.2501 also gives 200.
            operation.Rect = new tagRECT()
            {
                left = (int)(normalizedRect.Left * image.ImageResolution.cx),
                right = (int)(normalizedRect.Right * image.ImageResolution.cx),
                top = (int)(normalizedRect.Top * image.ImageResolution.cy),
                bottom = (int)(normalizedRect.Bottom * image.ImageResolution.cy)
            };
            return (INMImageOperation) operation;
        }

        public override int GetHashCode()
        {
            return normalizedRect.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CropOperation);
        }

        public bool Equals(CropOperation obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(obj, this)) return true;
            return normalizedRect == obj.normalizedRect;
        }

        public static void CropImageFromSource(String sourcePath, Rect location, Stream outputStream)
        {
            // The file stream stays open through both the apply and the export, because the using
            // block wraps both.
            using (FileStream fs = FileOperations.OpenRead(sourcePath))
            {
                ImageManager imageManager = new ImageManager(fs);
                if (imageManager != null)
                {
                    CropOperation cropOperation = new CropOperation(location);
                    using (Profiler.CreateSample("ImageEdit.ApplyOperation.ImageManager.Apply"))
                        imageManager.Apply(cropOperation);

                    using (Profiler.CreateSample("ImageEdit.PersistState.ImageManager.ExportTo"))
                        imageManager.ExportJpegTo(outputStream, 0.2);
                }
            }
        }
    }
}
