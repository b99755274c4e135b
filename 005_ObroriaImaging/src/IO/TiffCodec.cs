/*
 * Registers a codec that can both decode and encode files with the tif and tiff extensions,
 * creating a TiffDecoder or a TiffEncoder for the given file name.
 */
using Obroria.IO;

namespace Obroria.Imaging.IO
{
    public class TiffCodec : Codec<ImagingImage>
    {
        public TiffCodec() : base(CodecTypes.Decoder | CodecTypes.Encoder)
        {
            FilterName = "TIFF (Tag Image File Format)";
            Extensions.AddRange(new[] { "tif", "tiff" });
        }

        public override FileDecoder<ImagingImage> CreateDecoder(string filename)
        {
            return new TiffDecoder(filename);
        }

        public override FileEncoder<ImagingImage> CreateEncoder(string filename)
        {
            return new TiffEncoder(filename);
        }
    }
}
