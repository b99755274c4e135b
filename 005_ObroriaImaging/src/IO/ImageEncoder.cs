/*
 * Base for image encoders: Encode copies an image's sample layout, size and resolution into an
 * ImageInfo from CreateImageInfo, then passes both to the subclass's EncodeImage.
 */
using Obroria.IO;

namespace Obroria.Imaging.IO
{
    public abstract class ImageEncoder : FileEncoder<ImagingImage>
    {
        protected ImageEncoder(string filename)
            : base(filename)
        {
        }

        public override void Encode(ImagingImage image)
        {
            ImageInfo info = CreateImageInfo();

            info.BitsPerSample = (int)image.SampleResolution;
            info.SamplesPerPixel = image.SamplesPerPixel;
            info.Width = image.Width;
            info.Height = image.Height;

            info.HorizontalResolution = image.HorizontalResolution;
            info.VerticalResolution = image.VerticalResolution;

            EncodeImage(image, info);
        }

        public void EncodeImage(ImagingImage image)
        {
            // Passes no info, so EncodeImage overrides must accept null.
            EncodeImage(image, null);
        }

        public abstract void EncodeImage(ImagingImage image, ImageInfo info);

        /// <summary>
        /// Does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void EncodeThumbnail(ImagingImage image, ImageInfo info)
        {
        }

        protected virtual ImageInfo CreateImageInfo()
        {
            return new ImageInfo();
        }
    }
}
