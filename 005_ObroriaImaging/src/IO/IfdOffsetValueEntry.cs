/*
 * Directory entry whose value field points into the value buffer. The offset starts out
 * buffer-relative, SetOffsetBase adds the buffer's stream position, and GetBytes writes the result
 * as four bytes.
 */
using System;

namespace Obroria.Imaging.IO
{
    public class IfdOffsetValueEntry : IfdEntry
    {
        public int Offset;

        public IfdOffsetValueEntry(TiffTag tag, TiffFieldType type, int count, int offset, BitConverter2 converter)
            : base(tag, type, count, converter)
        {
            Offset = offset;
        }

        public override void SetOffsetBase(long valueOffset, int[] stripOffsets, int[] stripByteCounts)
        {
            Offset += (int) valueOffset;
        }

        protected override byte[] GetBytes()
        {
            return BitConverter.GetBytes(Offset);
        }
    }
}
