/*
 * Base for image decoders that caches per-image header information and decodes pixels on demand.
 * Subclasses supply Count, DecodeImageInfoData and DecodeImageData. The public methods call
 * Initialize first when needed, fill the ImageInfos slot for an index at most once, and then
 * create or size an image from it. DecodeImage(int) creates single-sample images only, while
 * decoding into a caller's image resizes that image first.
 */
using System;
using Obroria.IO;

namespace Obroria.Imaging.IO
{
    public abstract class ImageDecoder : FileDecoder<ImagingImage>
    {
        public abstract int Count { get; }

        private bool _initialized;
        protected bool Initialized 
        {
            get { return _initialized; }
            set { _initialized = value; }
        }

        private ImageInfo[] _imageInfos;
        protected ImageInfo[] ImageInfos
        {
            get { return _imageInfos; }
        }

        protected abstract ImageInfo DecodeImageInfoData(int index);
        protected abstract void DecodeImageData(ImagingImage image, int index);

        protected ImageDecoder(string filename)
            : base(filename)
        {
        }

        protected ImageDecoder(System.IO.Stream stream)
            : base(stream)
        {
        }

        protected override void DecodeCore(ImagingImage image, params object[] parameter)
        {
            DecodeImage(image, 0);
        }

        public ImageInfo DecodeImageInfo()
        {
            return DecodeImageInfo(0);
        }

        public virtual ImageInfo DecodeImageInfo(int index)
        {
            if (!Initialized)
                Initialize();
            // The first request for an index decodes and stores its info, and later requests
            // return the stored one. An index outside 0 to Count - 1 throws from the array.
            return ImageInfos[index] ?? (ImageInfos[index] = DecodeImageInfoData(index));
        }

        public ImagingImage DecodeImage()
        {
            return DecodeImage(0);
        }

        public ImagingImage DecodeImage(int index)
        {
            if (!Initialized)
                Initialize();

            DecodeImageInfo(index);
            ImageInfo info = ImageInfos[index];

            if (info.SamplesPerPixel != 1)
                throw new NotSupportedException();

            ImagingImage image = ImagingImage.CreateImage(info.SamplesPerPixel, (SampleResolution)info.BitsPerSample, info.Width, info.Height);

            DecodeImage(image, index);

            return image;
        }

        public virtual void DecodeImage(ImagingImage image, int index = 0)
        {
            if (image == null)
                throw new ArgumentNullException();

            Progress = 0;
            if (!Initialized)
                Initialize();

            DecodeImageInfo(index);
            ImageInfo info = ImageInfos[index];

            image.Resize(info.Width, info.Height);
            DecodeImageData(image, index);
        }


        protected virtual void Initialize()
        {
            // The flag is set before Count is read, so a subclass whose Count calls Initialize
            // when uninitialized does not run it a second time.
            _initialized = true;
            _imageInfos = new ImageInfo[Count];
        }
    }
}
