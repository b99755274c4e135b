/*
 * Reads TIFF files holding single-sample greyscale images with 8 or 16 bits per sample, either
 * uncompressed or PackBits-compressed. Initialize reads the byte-order mark and the 42 identifier,
 * walks the chain of image directories to record each one's offset, and then decodes every
 * directory into a TiffInfo through DecodeImageInfoData, which reads each 12-byte entry with
 * ReadValue, ReadValues or ReadString. DecodeImageData later loads each strip from the stream and
 * hands it to DecodeStrip, which picks the uncompressed or PackBits path. Both paths turn rows
 * into integer samples with GetLine, honouring the file byte order, and write them to the image as
 * IGrayscaleImage. Count and Identify trigger Initialize lazily.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Obroria.IO;

namespace Obroria.Imaging.IO
{
    public class TiffDecoder : ImageDecoder
    {
        #region Fields
        /// <summary>
        /// Set from the header in Initialize; GetLine compares it with the system order to choose
        /// how it assembles bytes.
        /// </summary>
        private ByteOrder _byteOrder;
        /// <summary>
        /// Null until Initialize creates it for the detected byte order; all directory reads go
        /// through it.
        /// </summary>
        private BinaryReader2 _reader;
        /// <summary>
        /// Absolute stream offsets of each image directory in chain order; the list index is the
        /// image index used by Count, DecodeImageInfoData and DecodeImageData.
        /// </summary>
        private readonly List<uint> IfdPositions = new List<uint>();
        /// <summary>
        /// Replaced in Initialize by a converter for the file byte order.
        /// </summary>
        private BitConverter2 _converter = new BitConverter2();

        /// <summary>
        /// Cached answer of Identify.
        /// </summary>
        private bool _isTiff;

        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new TiffDecoder for the given file.
        /// </summary>
        /// <param name="filename">The file name of the image to decode.</param>
        /// <exception cref="ArgumentNullException"><paramref name="filename"/> is null.</exception>
        /// <exception cref="FileNotFoundException">No file was found using the provided <paramref name="filename"/>.</exception>
        public TiffDecoder(string filename)
            : base(filename)
        {
        }

        /// <summary>
        /// Initializes a new TiffDecoder for the image read from <paramref name="stream"/>.
        /// </summary>
        /// <param name="stream">An input stream.</param>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/> is null.</exception>
        /// <remarks>The stream is not closed when the image is decoded.</remarks>
        public TiffDecoder(Stream stream)
            : base(stream)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reading Count initializes the decoder first, so it can throw on a stream that is not
        /// TIFF.
        /// </summary>
        public override int Count
        {
            get
            {
                if (!Initialized)
                    Initialize();
                return IfdPositions.Count;
            }
        }

        protected ByteOrder ByteOrder
        {
            get { return _byteOrder; }
        }

        /// <summary>
        /// Null before Initialize has run.
        /// </summary>
        protected BinaryReader2 Reader
        {
            get { return _reader; }
        }

        protected BitConverter2 BitConverter
        {
            get { return _converter; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Any exception from Initialize counts as not TIFF; once initialized, the cached answer is
        /// returned without touching the stream again.
        /// </summary>
        public override bool Identify()
        {
            if (Initialized)
                return _isTiff;
            try
            {
                Initialize();
                _isTiff = true;
            }
            catch (Exception)
            {
                _isTiff = false;
            }
            return _isTiff;
        }

        protected override void Initialize()
        {
            if (Initialized)
                return;

            // Byte order.
            switch (Stream.ReadByte() << 8 | Stream.ReadByte())
            {
                // The first two bytes are combined big-endian into one value: "II" selects
                // little-endian, "MM" big-endian.
                case 0x4949:
                    _byteOrder = ByteOrder.LittleEndian;
                    break;
                case 0x4D4D:
                    _byteOrder = ByteOrder.BigEndian;
                    break;
                default:
                    throw new InvalidDataException("Unkown byte order");
            }
            // The converter and reader are built only now, because every later multi-byte read
            // depends on the byte order.
            _converter = new BitConverter2(_byteOrder);
            _reader = new BinaryReader2(Stream, _byteOrder);

            // ID.
            if (Reader.ReadUInt16() != 42)
                throw new InvalidDataException("Missing TIFF ID");

            // Get directory offsets.
            for (uint i = Reader.ReadUInt32(); i != 0; i = Reader.ReadUInt32())
            {
                IfdPositions.Add(i);
                // Each directory holds a 2-byte entry count, 12 bytes per entry and then the
                // 4-byte offset of the next directory, which the loop header reads after the
                // entries are skipped; offset 0 ends the chain. Example: a directory at 8 with 10
                // entries has its next offset at 8 + 2 + 120 = 130.
                Stream.Position = i;
                uint fields = Reader.ReadUInt16();
                Stream.Position += fields * 12;
            }

            // Per-image info is filled in only after base.Initialize; DecodeImageInfoData itself
            // calls Initialize whenever Initialized is false.
            base.Initialize();

            for (int i = 0; i < IfdPositions.Count; i++)
                ImageInfos[i] = DecodeImageInfoData(i);
        }

        /// <summary>
        /// Each entry is tag (2 bytes), field type (2), value count (4) and a 4-byte value or
        /// offset. Every case must consume exactly those last 4 bytes so the next entry starts in
        /// the right place; ReadValue and ReadValues do this by returning to just past the value
        /// field.
        /// </summary>
        protected override ImageInfo DecodeImageInfoData(int index)
        {
            if (!Initialized)
                Initialize();

            if (index < 0 || index >= Count)
                throw new ArgumentException();

            TiffInfo info = new TiffInfo();

            // Seek.
            Stream.Position = IfdPositions[index];

            // Decode fields.
            info.StripCount = 0;	// So we can check for it being set more than once.
            // Zero means the tag was absent; DecodeImageData then treats the whole image as one
            // strip.
            info.RowsPerStrip = 0;
            // Resolution defaults to 1/1 with no absolute unit when the tags are missing.
            Rational resolutionX = Rational.One;
            Rational resolutionY = Rational.One;
            TiffResolutionUnit resUnit = TiffResolutionUnit.NoAbsoluteUnit;

            for (int j = Reader.ReadUInt16(); j > 0; j--)
            {
                TiffTag tag = (TiffTag)Reader.ReadUInt16();
                TiffFieldType type = (TiffFieldType)Reader.ReadUInt16();
                uint count = Reader.ReadUInt32();

                switch (tag)
                {
                    case TiffTag.ImageWidth:
                        info.Width = (int)ReadValue(type, count);
                        break;
                    case TiffTag.ImageLength:
                        info.Height = (int)ReadValue(type, count);
                        break;
                    case TiffTag.SamplesPerPixel:
                        int spp = (int)ReadValue(type, count);
                        if (spp != 1)
                            throw new NotSupportedException();
                        info.SamplesPerPixel = spp;
                        break;
                    case TiffTag.BitsPerSample:
                        int bps = (int)ReadValue(type, count);
                        if (bps != 16 && bps != 8)
                            throw new NotSupportedException();
                        info.BitsPerSample = bps;
                        break;
                    case TiffTag.PhotometricInterpretation:
                        int photometric = (int)ReadValue(type, count);
                        // Sets a sample count only when none has been read yet; a later
                        // SamplesPerPixel entry still overrides it.
                        if (info.SamplesPerPixel == 0 && (photometric == (int)TiffPhotometricInterpretation.WhiteIsZero || photometric == (int)TiffPhotometricInterpretation.BlackIsZero))		// Assume greyscale if there's no SamplesPerPixel value.
                            info.SamplesPerPixel = 1;
                        break;
                    case TiffTag.Compression:
                        var value = ReadValue(type, count);
                        info.Compression = (TiffCompression)(int)value;
                        if (info.Compression != TiffCompression.Uncompressed &&
                            info.Compression != TiffCompression.PackBits)
                            throw new NotSupportedException();
                        break;
                    case TiffTag.RowsPerStrip:
                        info.RowsPerStrip = (int)ReadValue(type, count);
                        break;
                    case TiffTag.XResolution:
                        resolutionX = (Rational)ReadValue(type, count);
                        break;
                    case TiffTag.YResolution:
                        resolutionY = (Rational)ReadValue(type, count);
                        break;
                    case TiffTag.ResolutionUnit:
                        resUnit = (TiffResolutionUnit)(int)ReadValue(type, count);
                        break;
                    case TiffTag.Make:
                        info.ScannerManufacturer = ReadString(type, count);
                        break;
                    case TiffTag.Model:
                        info.ScannerModel = ReadString(type, count);
                        break;
                    case TiffTag.Software:
                        info.Software = ReadString(type, count);
                        break;
                    case TiffTag.DateTime:
                        string dateTimeString = ReadString(type, count);
                        DateTime dateTime;
                        // Tries the colon-separated TIFF format first, then a culture-dependent
                        // general parse; an unparseable string becomes DateTime.MinValue rather
                        // than an error.
                        if (!DateTime.TryParseExact(dateTimeString, "yyyy:MM:dd HH:mm:ss", null, DateTimeStyles.None, out dateTime) &&
                            !DateTime.TryParse(dateTimeString, out dateTime))
                            dateTime = DateTime.MinValue;
                        info.DateTime = dateTime;
                        break;
                    case TiffTag.DocumentName:
                        info.DocumentName = ReadString(type, count);
                        break;
                    case TiffTag.PageName:
                        info.PageName = ReadString(type, count);
                        break;
                    case TiffTag.PageNumber:
                        // Read directly as two 16-bit values that together fill the 4-byte value
                        // field, so no ReadValue call is needed.
                        info.PageNo = Reader.ReadUInt16();
                        info.PageCount = Reader.ReadUInt16();
                        break;
                    case TiffTag.HostComputer:
                        info.ComputerName = ReadString(type, count);
                        break;
                    case TiffTag.Artist:
                        info.Artist = ReadString(type, count);
                        break;
                    case TiffTag.Copyright:
                        info.Copyright = ReadString(type, count);
                        break;
                    case TiffTag.ImageDescription:
                        info.ImageDescription = ReadString(type, count);
                        break;
                    case TiffTag.StripOffsets:
                        // This can turn up more than once; the strip count has to match each time.
                        if (info.StripCount != 0 && info.StripCount != count)
                            throw new InvalidDataException();
                        // Whichever strip tag appears first sets StripCount and the other must
                        // match; for example 5 offsets followed by 4 byte counts throws. The int[]
                        // cast throws InvalidCastException if the entry type is Ascii or Rational.
                        info.StripCount = count;
                        info.StripOffsets = (int[])ReadValues(type, count);
                        break;
                    case TiffTag.StripByteCounts:
                        if (info.StripCount != 0 && info.StripCount != count)
                            throw new InvalidDataException();
                        info.StripCount = count;
                        info.StripByteCounts = (int[])ReadValues(type, count);
                        break;
                    case TiffTag.SampleFormat:
                        // Only format values 1 and 4 pass; the value itself is not stored.
                        int format = (int)ReadValue(type, count);
                        if (format != 1 && format != 4)
                            throw new NotSupportedException();
                        break;
                    default:
                        // Tags above 0x7FFF with ASCII values are kept as private tags; every
                        // other unknown entry only has its 4-byte value field skipped, and any
                        // data it points to stays unread.
                        if ((int)tag > 0x7FFF && type == TiffFieldType.Ascii)
                            info.AddPrivateTag((int)tag, ReadString(type, count));
                        else
                            Reader.ReadBytes(4);
                        break;
                }
            }

            // Resolutions are converted only after all entries are read, so the tags may appear in
            // any order.
            info.ResolutionUnit = resUnit;
            info.HorizontalResolution = Rational.ToSingle(resolutionX);
            info.VerticalResolution = Rational.ToSingle(resolutionY);

            return info;
        }

        /// <summary>
        /// Throws InvalidCastException if type is not Ascii, because ReadValues then returns an
        /// array.
        /// </summary>
        protected string ReadString(TiffFieldType type, uint count)
        {
            return (string)ReadValues(type, count);
        }

        /// <summary>
        /// Count must be exactly 1. The value is read inline from the entry's value field unless
        /// its size exceeds 4 bytes (Rational or SRational here); in that case the field holds an
        /// offset to follow.
        /// </summary>
        protected object ReadValue(TiffFieldType type, uint count)
        {
            if (count != 1)
                throw new InvalidDataException();

            long origpos = Stream.Position;

            // If the value is not stored in the directory entry, we have to seek to its stored position.
            if (GetByteCount(type) * count > 4)
                Stream.Position = Reader.ReadUInt32();

            object ret;
            // Float and Double have sizes in GetByteCount but are rejected here with
            // NotSupportedException.
            switch (type)
            {
                case TiffFieldType.Byte:
                case TiffFieldType.SByte:
                case TiffFieldType.Undefined:
                    ret = (int)Reader.ReadByte();
                    break;
                case TiffFieldType.Short:
                case TiffFieldType.SShort:
                    ret = (int)Reader.ReadUInt16();
                    break;
                case TiffFieldType.Long:
                case TiffFieldType.SLong:
                    ret = Reader.ReadInt32();
                    break;
                case TiffFieldType.Rational:
                case TiffFieldType.SRational:
                    ret = new Rational(Reader.ReadInt32(), Reader.ReadInt32());
                    break;
                case TiffFieldType.Ascii:
                    throw new InvalidDataException();
                default:
                    throw new NotSupportedException();
            }

            // Returns to just past the 4-byte value field, whether or not the read jumped
            // elsewhere, so the next directory entry starts aligned.
            Stream.Position = origpos + 4;
            return ret;
        }

        /// <summary>
        /// Returns object: a string for Ascii, int[] for the byte, short and long kinds, and
        /// Rational[] for the rational kinds; callers cast the result.
        /// </summary>
        protected object ReadValues(TiffFieldType type, uint count)
        {
            // Values totalling at most 4 bytes, such as two Shorts or four ASCII characters, sit
            // inline in the value field; larger ones are reached through the offset stored there.
            long origpos = Stream.Position;

            // Rejects counts whose total size exceeds the whole stream before any array is
            // allocated; the product is computed as long, so 0x40000000 Long values (4 GiB) do not
            // overflow and are caught here.
            if ((long)GetByteCount(type) * count > Stream.Length)
                throw new InvalidDataException();

            // If the value is not stored in the directory entry, we have to seek to its stored position.
            if (GetByteCount(type) * count > 4)
                Stream.Position = Reader.ReadUInt32();

            object ret;
            switch (type)
            {
                case TiffFieldType.Ascii:
                    // Drops a single trailing NUL; embedded or repeated NULs stay in the string.
                    string tmp = new string(Reader.ReadChars((int)count));
                    if (tmp.EndsWith("\0"))
                        tmp = tmp.Substring(0, tmp.Length - 1);
                    ret = tmp;
                    break;
                case TiffFieldType.Byte:
                case TiffFieldType.SByte:
                case TiffFieldType.Undefined:
                    int[] bytes = new int[count];
                    for (int i = 0; i < count; i++)
                        bytes[i] = Reader.ReadByte();
                    ret = bytes;
                    break;
                case TiffFieldType.Short:
                case TiffFieldType.SShort:
                    int[] ints = new int[count];
                    for (int i = 0; i < count; i++)
                        ints[i] = Reader.ReadUInt16();
                    ret = ints;
                    break;
                case TiffFieldType.Long:
                case TiffFieldType.SLong:
                    // Long values go through ReadInt32, so values at or above 2^31 come back
                    // negative; DecodeImageData reinterprets strip offsets as uint for this
                    // reason.
                    ints = new int[count];
                    for (int i = 0; i < count; i++)
                        ints[i] = Reader.ReadInt32();
                    ret = ints;
                    break;
                case TiffFieldType.Rational:
                case TiffFieldType.SRational:
                    Rational[] rationals = new Rational[count];
                    for (int i = 0; i < count; i++)
                        rationals[i] = new Rational(Reader.ReadInt32(), Reader.ReadInt32());
                    ret = rationals;
                    break;
                default:
                    throw new NotSupportedException();
            }

            Stream.Position = origpos + 4;
            return ret;
        }

        /// <summary>
        /// Decodes the pixel data of the image at <paramref name="index"/> into <paramref name="image"/>.
        /// </summary>
        /// <param name="image">The image receiving the pixel data.</param>
        /// <param name="index">The index of the image in the file.</param>
        /// <exception cref="InvalidOperationException">No TIFF image information is available for <paramref name="index"/>.</exception>
        /// <exception cref="NotImplementedException">The bits per sample are not a multiple of 8.</exception>
        protected override void DecodeImageData(ImagingImage image, int index)
        {
            // Relies on ImageInfos having been filled by Initialize.
            TiffInfo info = ImageInfos[index] as TiffInfo;
            if (info == null)
                throw new InvalidOperationException();

            if (info.BitsPerSample % 8 != 0)
                throw new NotImplementedException();

            if (info.StripOffsets == null || info.StripByteCounts == null)
                throw new InvalidDataException();

            // The offsets array sets the strip count; extra byte counts are ignored, too few
            // throw.
            int stripCount = info.StripOffsets.Length;
            if (info.StripByteCounts.Length < stripCount)
                throw new InvalidDataException();
            int y = 0;
            int rowsPerStrip = info.RowsPerStrip;
            // A missing or zero RowsPerStrip means one strip covering the whole image.
            if (rowsPerStrip <= 0 && image.Height > 0)
                rowsPerStrip = image.Height;
            int stripHeight = rowsPerStrip;

            // The last strip holds the leftover rows. Example: height 100 with 32 rows per strip
            // gives strips of 32, 32, 32 and 4; height 96 gives remainder 0, which is replaced by
            // a full 32.
            int remainder = image.Height % rowsPerStrip;
            if (remainder == 0)
                remainder = rowsPerStrip;

            for (int i = 0; i < stripCount; i++)
            {
                int stripByteCount = info.StripByteCounts[i];
                // The offset is read as unsigned because ReadValues stores Long values as int, and
                // the strip must end within the stream.
                if (stripByteCount < 0 || (long)(uint)info.StripOffsets[i] + stripByteCount > Stream.Length)
                    throw new InvalidDataException();

                Stream.Position = (uint)info.StripOffsets[i];
                byte[] stripData = new byte[stripByteCount];

                // Only the final strip uses the shortened height; the row count comes from the
                // strip's position, not from its data.
                if (i == stripCount - 1)
                    stripHeight = remainder;

                Stream.Read(stripData, 0, info.StripByteCounts[i]);
                
                // Percentage of strips read; with 4 strips it reports 25, 50, 75 and 100.
                Progress = 100 * (i+1) / stripCount;

                DecodeStrip(stripData, image, (TiffInfo)ImageInfos[index], y, stripHeight);
                // y tracks the image row where the next strip starts.
                y += stripHeight;
            }
        }

        private void DecodeStrip(byte[] data, ImagingImage image, TiffInfo imageInfo, int stripY, int stripHeight)
        {
            // Undefined compression is decoded as uncompressed.
            switch (imageInfo.Compression)
            {
                case TiffCompression.Undefined:
                case TiffCompression.Uncompressed:
                    DecodeUncompressedStrip(data, image, imageInfo, stripY, stripHeight);
                    break;
                case TiffCompression.Lzw:
                    throw new NotImplementedException();
                case TiffCompression.PackBits:
                    DecodePackedBitsStrip(data, image, imageInfo, stripY, stripHeight);
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Rows are packed back to back with no padding: stride is width × bytes per sample, so a
        /// 640-pixel 16-bit row takes 1280 bytes and row y starts at y × 1280. The image must
        /// implement IGrayscaleImage or the cast throws.
        /// </summary>
        private void DecodeUncompressedStrip(byte[] data, ImagingImage image, ImageInfo imageInfo, int stripY, int stripHeight)
        {
            IGrayscaleImage grayscaleImage = (IGrayscaleImage) image;
            int bytesPerSample = imageInfo.BitsPerSample / 8;
            int stride = image.Width * bytesPerSample;
            int[] lineBuffer = new int[image.Width];

            for (int y = 0; y < stripHeight; y++)
            {
                GetLine(data, y * stride, stride, bytesPerSample, lineBuffer);
                grayscaleImage.SetPixels(0, stripY + y, lineBuffer);
            }
        }

        /// <summary>
        /// Expands PackBits runs into a one-row byte buffer and flushes it to the image each time
        /// exactly one row's bytes are collected. A header byte n from 0 to 127 copies the next n +
        /// 1 bytes; n from -127 to -1 repeats the next byte 1 − n times; -128 copies nothing.
        /// Example: 0x02 copies three literal bytes, 0xFE (-2) repeats the following byte three
        /// times.
        /// </summary>
        private void DecodePackedBitsStrip(byte[] data, ImagingImage image, ImageInfo imageInfo, int stripY, int stripHeight)
        {
            IGrayscaleImage grayscaleImage = (IGrayscaleImage) image;

            int lineCount = image.Width;
            int bytesPerSample = imageInfo.BitsPerSample / 8;
            int lineByteCount = image.Width * bytesPerSample;
            byte[] lineBuffer = new byte[lineCount * bytesPerSample];
            int[] intermediateLineBuffer = new int[lineCount];
            int dataSize = data.Length;

            int lineIndex = 0;
            int currentBufferIndex = 0;
            int i = 0;

            while (i < dataSize)
            {
                sbyte b = (sbyte)data[i++];
                int copyCount;

                if (b >= 0 && b <= 127)
                {
                    copyCount = b + 1;
                    // A run that would read past the input or spill past the end of the current
                    // row throws, so runs never cross row boundaries.
                    if (i + copyCount > dataSize || currentBufferIndex + copyCount > lineBuffer.Length)
                        throw new InvalidDataException();
                    for (int j = 0; j < copyCount; j++)
                        lineBuffer[currentBufferIndex++] = data[i++];
                }
                else if (b >= -127 && b <= -1)
                {
                    copyCount = -b + 1;
                    if (i >= dataSize || currentBufferIndex + copyCount > lineBuffer.Length)
                        throw new InvalidDataException();
                    byte RepeatedByte = data[i++];
                    for (int j = 0; j < copyCount; j++)
                        lineBuffer[currentBufferIndex++] = RepeatedByte;
                }

                // This check runs after every header byte, including -128.
                if (currentBufferIndex == lineByteCount)
                {
                    GetLine(lineBuffer, 0, lineByteCount, bytesPerSample, intermediateLineBuffer);
                    grayscaleImage.SetPixels(0, stripY + lineIndex++, intermediateLineBuffer);
                    currentBufferIndex = 0;
                }
            }

            // Checked only in debug builds; release builds accept a strip that decodes to fewer
            // rows.
            Debug.Assert(lineIndex == stripHeight);
        }

        /// <summary>
        /// Packs each group of bytesPerSample bytes from value[startIndex..startIndex+count) into
        /// one int, writing from line[0] onward; count must be a multiple of bytesPerSample. When
        /// the file order equals the system order the first byte is least significant, otherwise
        /// the last one is. Example for 16 bits: bytes 34 12 in the first case and 12 34 in the
        /// second both give 0x1234.
        /// </summary>
        public void GetLine(byte[] value, int startIndex, int count, int bytesPerSample, int[] line)
        {
            int endIndex = startIndex + count;
            int v;
            int outIndex = 0;
            if (ByteOrder == BitConverter2.SystemByteOrder)
            {
                for (int inIndex = startIndex; inIndex < endIndex; inIndex += bytesPerSample)
                {
                    v = 0;
                    for (int i = 0; i < bytesPerSample; i++)
                        v |= value[inIndex + i] << (8 * i);
                    line[outIndex++] = v;
                }
            }
            else
            {
                for (int inIndex = startIndex; inIndex < endIndex; inIndex += bytesPerSample)
                {
                    v = 0;
                    int n1 = inIndex + bytesPerSample - 1;
                    for (var i = 0; i < bytesPerSample; i++)
                        v |= value[n1 - i] << (8 * i);
                    line[outIndex++] = v;
                }
            }
        }

        /// <summary>
        /// Size in bytes of one value of each field type; ReadValue and ReadValues use it to choose
        /// between inline values and offsets, and ReadValues also uses it for its length check.
        /// Unknown types throw NotSupportedException.
        /// </summary>
        protected static int GetByteCount(TiffFieldType type)
        {
            switch (type)
            {
                case TiffFieldType.Byte:
                case TiffFieldType.Ascii:
                case TiffFieldType.SByte:
                case TiffFieldType.Undefined:
                    return 1;
                case TiffFieldType.Short:
                case TiffFieldType.SShort:
                    return 2;
                case TiffFieldType.Long:
                case TiffFieldType.SLong:
                    return 4;
                case TiffFieldType.Rational:
                case TiffFieldType.SRational:
                    return 8;
                case TiffFieldType.Float:
                    return 4;
                case TiffFieldType.Double:
                    return 8;
                default:
                    throw new NotSupportedException();
            }
        }
        #endregion
    }
}
