/*
 * Directory entry holding one integer inside its four value bytes; for strip tags, Update replaces
 * the value with the first strip offset or byte count.
 */
using System;

namespace Obroria.Imaging.IO
{
    public class IfdSmallValueEntry : IfdEntry
    {
        public int Value;

        public IfdSmallValueEntry(TiffTag tag, TiffFieldType type, int value, BitConverter2 converter) : this(tag, type, 1,value, converter)
        {
        }

        public IfdSmallValueEntry(TiffTag tag, TiffFieldType type, int count, int value, BitConverter2 converter)
            : base(tag, type, count, converter)
        {
        Value = value;
    }
        /// <summary>
        /// The uint keeps its bit pattern: 0xFFFFFFFF becomes -1 and is written as the same four
        /// bytes.
        /// </summary>
        public IfdSmallValueEntry(TiffTag tag, TiffFieldType type, int count, uint value, BitConverter2 converter)
            : base(tag, type, count, converter)
        {
            Value = (int)value;
        }

        /// <summary>
        /// Ignores the value buffer position because nothing is stored out of line; for strip tags,
        /// the arrays must hold at least one element.
        /// </summary>
        public override void SetOffsetBase(long valueOffset, int[] stripOffsets, int[] stripByteCounts)
        {
            if (this.Tag == TiffTag.StripOffsets)
                Value = stripOffsets[0];
            else if(Tag == TiffTag.StripByteCounts)
                Value = stripByteCounts[0];
        }

        /// <summary>
        /// Starts from four zero bytes and writes the value at the front in the field's width, so a
        /// Short fills two bytes and leaves two zeros. Byte types are written as a two-byte short
        /// of the low byte.
        /// </summary>
        protected override byte[] GetBytes()
        {
            byte[] arr = new byte[4];
            arr.Initialize();
            switch (Type)
            {
                case TiffFieldType.Byte:
                case TiffFieldType.SByte:
                    BitConverter.GetBytes((short)(byte)Value).CopyTo(arr, 0);
                    break;
                case TiffFieldType.Short:
                case TiffFieldType.SShort:
                    BitConverter.GetBytes((short) Value).CopyTo(arr, 0);
                    break;
                case TiffFieldType.Long:
                case TiffFieldType.SLong:
                    BitConverter.GetBytes(Value).CopyTo(arr, 0);
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return arr;
        }
    }
}
