/*
 * Directory entry whose value bytes, which Ifd packs to at most four, are written unchanged.
 */
namespace Obroria.Imaging.IO
{
    public class IfdLowLevelEntry : IfdEntry
    {
        public readonly byte[] Value;

        public IfdLowLevelEntry(TiffTag tag, TiffFieldType type, int count, byte[] value, BitConverter2 converter) : base(tag, type, count, converter)
        {
            Value = value;
        }

        protected override byte[] GetBytes()
        {
            return Value;
        }
    }
}
