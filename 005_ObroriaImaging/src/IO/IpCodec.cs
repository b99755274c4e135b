/*
 * Registers a decode-only codec for four file extensions and creates an IpDecoder for each file
 * opened through it.
 */
using Obroria.IO;

namespace Obroria.Imaging.IO
{
    public class IpCodec : Codec<ImagingImage>
    {
        public IpCodec() : base(CodecTypes.Decoder)
        {
            FilterName = "Micron Images";
            Extensions.AddRange(new[] { "ipl", "iph", "ipr", "ipc" });
        }

        public override FileDecoder<ImagingImage> CreateDecoder(string filename)
        {
            return new IpDecoder(filename);
        }
    }
}
