/*
 * Builds one TIFF image file directory in memory and writes it in two passes. The AddTag overloads
 * check each value against the field type that GetFieldType assigns to the tag. Each value is then
 * either kept inside its entry or appended to a shared value buffer, with the entry holding a
 * buffer-relative offset. Write emits the entry count, the entries, a zero placeholder for the
 * next-directory offset and then the value buffer, remembering where the directory and the buffer
 * start. Update must come after Write, once strip positions and sizes are known: it rebases offset
 * entries, fills in the strip values and rewrites everything in place.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Obroria.IO;

namespace Obroria.Imaging.IO
{
    /// <summary>
    /// Base class for an Image file directory (IFD). 
    /// </summary>
    public class Ifd
    {
        /// <summary>
        /// Exposes the byte-order converter given to the constructor; every entry and every value
        /// placed in the buffer uses it, so all bytes of the directory share one byte order.
        /// </summary>
        protected BitConverter2 BitConverter
        {
            get { return _converter; }
        }

        /// <summary>
        /// Entries in insertion order until Update sorts them by tag; Write and Update both emit
        /// them in list order.
        /// </summary>
        List<IfdEntry> _entries = new List<IfdEntry>();
        /// <summary>
        /// Running byte length of _valuesBuffer, so it is the buffer-relative offset that the next
        /// out-of-line value will get.
        /// </summary>
        private int _offset;
        /// <summary>
        /// Out-of-line values, appended in AddTag call order and written right after the directory
        /// by Write.
        /// </summary>
        List<byte> _valuesBuffer = new List<byte>();
        /// <summary>
        /// Buffer-relative start of the StripByteCounts values, set only when that tag has more
        /// than one value; Update overwrites the bytes there.
        /// </summary>
        private int _stripByteCountsOffset;
        private int _stripOffsetsOffset;
        /// <summary>
        /// Stream position of the entry count, set by Write; Update seeks two bytes past it to
        /// reach the first entry.
        /// </summary>
        private long _ifdPosition;
        /// <summary>
        /// Absolute stream position of the value buffer, added by Update to every buffer-relative
        /// offset.
        /// </summary>
        private long _valuePosition;
        private BitConverter2 _converter;


        public Ifd(BitConverter2 converter)
        {
            _converter = converter;
        }

        /// <summary>
        /// Adds a single integer stored inside the entry. Only Short, Long, SShort and SLong tags
        /// are accepted; any other field type, such as a Rational tag, raises ArgumentException.
        /// </summary>
        public void AddTag(TiffTag tag, int value)
        {
            TiffFieldType fieldType = GetFieldType(tag);
            if (fieldType != TiffFieldType.Short &&
                fieldType != TiffFieldType.Long &&
                fieldType != TiffFieldType.SShort &&
                fieldType != TiffFieldType.SLong)
                throw new ArgumentException();
            _entries.Add(new IfdSmallValueEntry(tag, fieldType, 1, value, this.BitConverter));
        }

        public void AddTag(TiffTag tag, int[] values)
        {
            if (values == null)
                throw new ArgumentNullException();
            if (values.Length == 0)
                throw new ArgumentOutOfRangeException();

            // A one-element array goes through the single-value overload, so it becomes an
            // IfdSmallValueEntry that Update can refill for strip tags.
            if (values.Length == 1)
                AddTag(tag, values[0]);
            else
            {
                TiffFieldType fieldType = GetFieldType(tag);
                byte[] bytes = null;
                // Packs every value into the tag's field width with the Ifd converter; values
                // wider than the field keep only their low bytes through the casts.
                switch (fieldType)
                {
                    case TiffFieldType.Byte:
                    case TiffFieldType.SByte:
                        bytes = new byte[values.Length];
                        for (int i = 0; i < values.Length; i++)
                            bytes[i] = (byte)values[i];
                        break;
                    case TiffFieldType.Short:
                    case TiffFieldType.SShort:
                        bytes = new byte[values.Length * 2];
                        for (int i = 0; i < values.Length; i++)
                            BitConverter.GetBytes((short)values[i]).CopyTo(bytes, i * 2);
                        break;
                    case TiffFieldType.Long:
                    case TiffFieldType.SLong:
                        bytes = new byte[values.Length * 4];
                        for (int i = 0; i < values.Length; i++)
                            BitConverter.GetBytes(values[i]).CopyTo(bytes, i * 4);
                        break;
                    case TiffFieldType.Ascii:
                    case TiffFieldType.Rational:
                    case TiffFieldType.SRational:
                    case TiffFieldType.Float:
                    case TiffFieldType.Double:
                    case TiffFieldType.Undefined:
                        throw new ArgumentException();
                    default:
                        throw new InvalidOperationException();
                }

                // The values stay inline if they pack into four bytes: two Shorts take 4 bytes and
                // stay in the entry, while three Shorts take 6 and go to the buffer.
                if (bytes.Length <= 4)
                    _entries.Add(new IfdLowLevelEntry(tag, fieldType, values.Length, bytes, this.BitConverter));
                else
                {
                    // Records where the strip tables start in the buffer so Update can overwrite
                    // them with the real values. Both tags are Long, so any array of two or more
                    // values is at least 8 bytes and always lands here.
                    if (tag == TiffTag.StripByteCounts)
                        _stripByteCountsOffset = _offset;
                    else if (tag == TiffTag.StripOffsets)
                        _stripOffsetsOffset = _offset;
                    _valuesBuffer.AddRange(bytes);
                    _entries.Add(new IfdOffsetValueEntry(tag, fieldType, values.Length, _offset, this.BitConverter));
                    // Advances only after the offset is recorded, so the entry points at the start
                    // of its own bytes: with _offset at 8 and 12 bytes added, the entry holds 8
                    // and _offset becomes 20.
                    _offset += bytes.Length;
                }
            }
        }

        public void AddTag(TiffTag tag, string value)
        {
            TiffFieldType fieldType = GetFieldType(tag);

            if (fieldType != TiffFieldType.Ascii)
                throw new ArgumentException();

            // The string is stored with a trailing NUL; up to 4 bytes fit in the entry itself,
            // longer strings go to the value buffer.
            List<byte> arr = EncodeString(value);
            if (arr.Count <= 4)
            {
                _entries.Add(new IfdLowLevelEntry(tag, TiffFieldType.Ascii, arr.Count, arr.ToArray(), this.BitConverter));
                return;
            }
            _entries.Add(new IfdOffsetValueEntry(tag, TiffFieldType.Ascii, arr.Count, _offset, this.BitConverter));
            _valuesBuffer.AddRange(arr);
            _offset += arr.Count;
        }

        /// <summary>
        /// Stores a fraction as two 4-byte integers, numerator first, always in the value buffer
        /// because 8 bytes exceed the inline space; the count is 1 for the one rational.
        /// </summary>
        public void AddTag(TiffTag tag, int numerator, int denominator)
        {
            TiffFieldType fieldType = GetFieldType(tag);
            if (fieldType != TiffFieldType.Rational &&
                fieldType != TiffFieldType.SRational)
                throw new ArgumentException();
            byte[] numeratorBytes = BitConverter.GetBytes(numerator);
            byte[] denominatorBytes = BitConverter.GetBytes(denominator);
            _entries.Add(new IfdOffsetValueEntry(tag, fieldType, 1, _offset, this.BitConverter));
            _valuesBuffer.AddRange(numeratorBytes);
            _valuesBuffer.AddRange(denominatorBytes);
            _offset += 8;
        }

        public void AddTag(TiffTag tag, decimal value)
        {
            TiffFieldType fieldType = GetFieldType(tag);
            if (fieldType != TiffFieldType.Rational &&
                fieldType != TiffFieldType.SRational)
                throw new ArgumentException();

            // Element 3 of GetBits holds the decimal's scale in its upper half; the mask keeps the
            // low four bits of it, and the divider is ten to that power. For 0.125 the scale is 3,
            // so the divider is 1000 and the numerator 125.
            int[] bits = decimal.GetBits(value);
            int divider = (int)Math.Pow(10, (bits[3] & 0x000F0000) >> 16);
            // The value is scaled by the power of ten, so 2.5 is written as 25/10.
            int numerator = decimal.ToInt32(value * divider);

            byte[] numeratorBytes = BitConverter.GetBytes(numerator);
            byte[] denominatorBytes = BitConverter.GetBytes(divider);
            _entries.Add(new IfdOffsetValueEntry(tag, fieldType, 1, _offset, this.BitConverter));
            _valuesBuffer.AddRange(numeratorBytes);
            _valuesBuffer.AddRange(denominatorBytes);
            _offset += 8;
        }

        /// <summary>
        /// Writes the directory at the current stream position and returns the position of the
        /// 4-byte next-directory placeholder so the caller can patch it later. Offset entries still
        /// hold buffer-relative values at this point; Update rewrites them.
        /// </summary>
        public long Write(BinaryWriter2 writer)
        {
            _ifdPosition = writer.BaseStream.Position; // Save the IFD position for resetting after writing image data.

            writer.Write((short)_entries.Count);

            foreach (IfdEntry entry in _entries)
                writer.Write(entry.Data);

            long offsetToImageData = writer.BaseStream.Position;
            writer.Write(0); // We don't know the offset now

            _valuePosition = writer.BaseStream.Position;

            writer.Write(_valuesBuffer.ToArray());
            return offsetToImageData;
        }

        /// <summary>
        /// Rewrites the directory once the strip data has been placed. Entries are sorted by tag,
        /// rebased and written starting at the first entry slot Write used. The multi-strip tables
        /// are then overwritten in the buffer and the stream position is restored. SetOffsetBase
        /// adds to the stored offset, so a second Update would add the base again.
        /// </summary>
        public void Update(BinaryWriter2 writer, int[] stripByteCounts, int[] stripOffsets)
        {
            _entries = (from x in _entries orderby x.Tag ascending select x).ToList();

            long backup = writer.BaseStream.Position;
            writer.BaseStream.Position = _ifdPosition + 2;

            foreach (IfdEntry entry in _entries)
            {
                entry.SetOffsetBase(_valuePosition, stripOffsets, stripByteCounts);
                writer.Write(entry.Data);
            }


            // With a single strip, the value sits in an IfdSmallValueEntry that SetOffsetBase has
            // already filled, so only tables of two or more need the buffer overwritten. Each
            // value is written as a 4-byte integer, matching the Long type of these tags.
            if (stripByteCounts.Length > 1)
            {
                // Write the StripByteCounts
                writer.BaseStream.Position = (_valuePosition) + _stripByteCountsOffset;
                foreach (int i in stripByteCounts)
                    writer.Write(i);
            }

            if (stripOffsets.Length > 1)
            {
                writer.BaseStream.Position = (_valuePosition) + _stripOffsetsOffset;
                foreach (int i in stripOffsets)
                    writer.Write(i);
            }

            writer.BaseStream.Position = backup;
        }

        #region Strings

        /// <summary>
        /// Maps a tag to the one field type the AddTag overloads accept for it. Unlisted tags above
        /// 32767 are treated as ASCII; any other unlisted tag raises NotSupportedException.
        /// </summary>
        protected TiffFieldType GetFieldType(TiffTag tag)
        {
            switch (tag)
            {
                // Incomplete list, only specifies common tags
                case TiffTag.NewSubfileType:
                case TiffTag.FreeOffsets:
                case TiffTag.FreeByteCounts:
                case TiffTag.T4Options:
                case TiffTag.T6Options:
                case TiffTag.TileOffsets:
                case TiffTag.JpegInterChangeFormat:
                case TiffTag.JpegInterChangeFormatLength:
                case TiffTag.JpeqQTables:
                case TiffTag.JpegDcTables:
                case TiffTag.JpegAcTables:
                case TiffTag.ReferenceBlackWhite: // LONG type
                    return TiffFieldType.Long;

                case TiffTag.ExtraSamples:
                    return TiffFieldType.Short;

                case TiffTag.ImageWidth:
                case TiffTag.ImageLength:
                case TiffTag.StripOffsets:
                case TiffTag.RowsPerStrip:
                case TiffTag.StripByteCounts:
                case TiffTag.TileWidth:
                case TiffTag.TileLength:
                case TiffTag.TileByteCounts: // Values can be LONG or SHORT
                    return TiffFieldType.Long;

                case TiffTag.SubfileType:
                case TiffTag.BitsPerSample:
                case TiffTag.Compression:
                case TiffTag.PhotometricInterpretation:
                case TiffTag.Thresholding:
                case TiffTag.CellWidth:
                case TiffTag.CellLength:
                case TiffTag.FillOrder:
                case TiffTag.Orientation:
                case TiffTag.SamplesPerPixel:
                case TiffTag.MinSampleValue:
                case TiffTag.MaxSampleValue:
                case TiffTag.PlanarConfiguration:
                case TiffTag.GrayResponseUnit:
                case TiffTag.GrayResponseCurve:
                case TiffTag.ResolutionUnit:
                case TiffTag.PageNumber:
                case TiffTag.TransferFunction:
                case TiffTag.Predictor:
                case TiffTag.ColorMap:
                case TiffTag.HalftoneHints:
                case TiffTag.InkSet:
                case TiffTag.NumberOfInks:
                case TiffTag.SampleFormat:
                case TiffTag.TransfeRange:
                case TiffTag.JpegProc:
                case TiffTag.JpegRestartInterval:
                case TiffTag.JpegLosslessPredictors:
                case TiffTag.JpegPointTransforms:
                case TiffTag.YCbCrSubSampling:
                case TiffTag.YCbCrPositioning:
                    return TiffFieldType.Short;

                case TiffTag.XResolution:
                case TiffTag.YResolution:
                case TiffTag.XPosition:
                case TiffTag.YPosition:
                case TiffTag.WhitePoint:
                case TiffTag.PrimaryChromacities:
                case TiffTag.YCbCrCoefficients:
                    return TiffFieldType.Rational;

                case TiffTag.DocumentName:
                case TiffTag.ImageDescription:
                case TiffTag.Make:
                case TiffTag.Model:
                case TiffTag.PageName:
                case TiffTag.Software:
                case TiffTag.DateTime:
                case TiffTag.Artist:
                case TiffTag.HostComputer:
                case TiffTag.InkNames:
                case TiffTag.TargetPrinter:
                case TiffTag.Copyright:
                    return TiffFieldType.Ascii;

                case TiffTag.DotRange:
                    return TiffFieldType.Short;

                default:
                    if ((int)tag > 32767)
                        return TiffFieldType.Ascii;
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Keeps the low byte of each char and appends a zero terminator, so "abc" becomes four
        /// bytes and an empty string becomes one byte.
        /// </summary>
        protected List<byte> EncodeString(string str)
        {
            var list = new List<byte>(str.Length + 1);
            list.AddRange(from ch in str select (byte)ch);
            list.Add((byte)0);
            return list;
        }
        #endregion String
    }
}
