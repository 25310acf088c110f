// Stand-in for the host's image processing library: loads an image, applies edit operations
// (the crop is done for real with System.Drawing) and exports the result as JPEG.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace ImageProcessLib
{
    public struct tagRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    public struct tagSIZE
    {
        public int cx;
        public int cy;
    }

    public interface INMImageOperation
    {
        Bitmap Apply(Bitmap image);
    }

    public interface INMImageOperationCrop
    {
        tagRECT Rect { get; set; }
    }

    public interface INMImageManager
    {
        tagSIZE ImageResolution { get; }
    }

    /// <summary>An edit that the image manager applies through the image operation it creates.</summary>
    [Serializable]
    public abstract class ImageEditOperation
    {
        protected abstract INMImageOperation CreateOperation(INMImageManager image);

        internal INMImageOperation Create(INMImageManager image)
        {
            return CreateOperation(image);
        }
    }

    public static class OperationFactory
    {
        private const string CropOperationId = "Image.Operation.Crop.{075A12DF-4B8A-40d8-B18F-C444A12E3F5E}";

        public static object CreateOperation(string operationId)
        {
            if (operationId == CropOperationId)
            {
                return new CropImageOperation();
            }

            throw new NotSupportedException(operationId);
        }

        private sealed class CropImageOperation : INMImageOperation, INMImageOperationCrop
        {
            public tagRECT Rect { get; set; }

            public Bitmap Apply(Bitmap image)
            {
                var area = Rectangle.Intersect(
                    Rectangle.FromLTRB(Rect.left, Rect.top, Rect.right, Rect.bottom),
                    new Rectangle(0, 0, image.Width, image.Height));
                if (area.Width <= 0 || area.Height <= 0)
                {
                    throw new ArgumentException("The crop rectangle lies outside the image.");
                }

                return image.Clone(area, image.PixelFormat);
            }
        }
    }

    public class ImageManager : INMImageManager
    {
        private Bitmap image;

        public ImageManager(Stream stream)
        {
            image = new Bitmap(stream);
        }

        public tagSIZE ImageResolution
        {
            get { return new tagSIZE { cx = image.Width, cy = image.Height }; }
        }

        public void Apply(ImageEditOperation operation)
        {
            var result = operation.Create(this).Apply(image);
            image.Dispose();
            image = result;
        }

        /// <summary>Writes the image as JPEG; quality runs from 0 to 1.</summary>
        public void ExportJpegTo(Stream stream, double quality)
        {
            var encoder = ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)(quality * 100));
                image.Save(stream, encoder, parameters);
            }
        }
    }
}
