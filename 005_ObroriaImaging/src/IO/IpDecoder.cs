/*
 * Reads a single-image grayscale format: a text header in code page 1252 followed by raw pixel
 * rows. Initialize reads the first line to decide whether the file is recognized, remembers the
 * position after it, and prepares the shared image info array. DecodeImageInfoData then reads "KEY
 * =value" lines into an IpInfo until the HEADER length, a COMMENT line or the end of file, and
 * validates the sizes. DecodeImageData seeks to the header length and assembles each pixel from
 * its bytes. ReadLine and ReadComment share _textPosition, the count of header characters
 * consumed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using String = System.String;

namespace Obroria.Imaging.IO
{
    public class IpDecoder : ImageDecoder
    {
        /// <summary>
        /// Created by Initialize over the decoder's stream; ReadLine and ReadComment both read
        /// through it, so text it has buffered stays available to both.
        /// </summary>
        private StreamReader _reader;
        private bool _isIpx;
        /// <summary>
        /// Stream position taken right after the identification line; DecodeImageInfoData seeks
        /// back to it before reading properties.
        /// </summary>
        private long _propertiesPosition = -1;
        /// <summary>
        /// Number of characters consumed by ReadLine; it bounds the property loop against the
        /// header length and sets where ReadComment starts.
        /// </summary>
        private long _textPosition;
        /// <summary>
        /// Byte offset where pixel data starts, taken from the HEADER key; it is int.MaxValue while
        /// still unknown.
        /// </summary>
        private int _headerLength;
        /// <summary>
        /// Bytes per pixel from the BYTE PER PIXEL key; it must be 1 to 4.
        /// </summary>
        private int _bytesPerPixel;

        public IpDecoder(string filename) : base(filename)
        {
        }

        public IpDecoder(System.IO.FileStream stream) : base(stream)
        {
        }

        protected enum Months
        {
            Jan = 1, Feb, Mar, Apr, May, Jun, Jul, Aug, Sep, Oct, Nov, Dec
        }

        /// <summary>
        /// Always one image; reading the count first runs Initialize if needed, which opens the
        /// reader and checks the first line.
        /// </summary>
        public override int Count
        {
            get
            {
                if (!Initialized)
                {
                    try
                    {
                        Initialize();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                return 1;
            }
        }

        /// <summary>
        /// True only when the first header line, with trailing whitespace removed, equals the
        /// expected identification text; other files still initialize but report false.
        /// </summary>
        public override bool Identify()
        {
            if (!Initialized)
            {
                try
                {
                    Initialize();
                }
                catch (Exception)
                {
                    throw;
                }
            }
            return _isIpx;
        }

        /// <summary>
        /// Runs at most once, triggered by Count, Identify or the base decode methods;
        /// base.Initialize sizes the info array from Count, which is 1.
        /// </summary>
        protected override void Initialize()
        {
            _reader = new StreamReader(this.Stream, System.Text.Encoding.GetEncoding(1252));
            string type = ReadLine().TrimEnd();
            if (type == "OBRORIA micron Data File")
                _isIpx = true;

            _propertiesPosition = this.Stream.Position;


            base.Initialize();
        }

        /// <summary>
        /// Parses the header properties of the one image. Lines without " =" are skipped, and the
        /// text after " =" is the value, with any leading space kept unless a case trims it.
        /// </summary>
        protected override ImageInfo DecodeImageInfoData(int index)
        {
            IpInfo info = new IpInfo();

            this.Stream.Position = _propertiesPosition;
            info.SamplesPerPixel = 1;
            // Set to the largest int so the loop runs until a HEADER line is seen; a file with no
            // HEADER keeps this value and is rejected after the loop.
            _headerLength = int.MaxValue;
            String line;
            // Lines are read up to the HEADER bound, the COMMENT break or the end of file.
            while (_textPosition < _headerLength && (line = ReadLine()) != null)
            {
                // A COMMENT line ends the property list, and the rest of the header up to its
                // length is read as comment text.
                if (line.StartsWith("COMMENT"))
                {
                    info.Comment = ReadComment();
                    break;
                }
                int index_kv = line.IndexOf(" =");
                if (index_kv == -1)
                    continue; // We should throw an exception here, but it would abort reading some working files.
                String key = line.Substring(0, index_kv);
                String value = line.Substring(index_kv + 2);

                switch (key)
                {
                    case "CREATED":
                        {
                            // The date must match a fixed English pattern of weekday, month, day,
                            // time and year; any other text makes ParseExact throw
                            // FormatException.
                            info.Created = DateTime.ParseExact(value.Trim(), "ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture);
                        } break;
                    case "HEADER":
                        _headerLength = int.Parse(value);
                        break;
                    // YPIXEL gives the width and XPIXEL the height; the RESOLUTION keys below
                    // follow the same crossing.
                    case "YPIXEL":
                        info.Width = int.Parse(value);
                        break;
                    case "XPIXEL":
                        info.Height = int.Parse(value);
                        break;
                    case "BYTE PER PIXEL":
                        _bytesPerPixel = int.Parse(value);
                        info.BitsPerSample = _bytesPerPixel * 8;
                        break;
                    // The value has the form "approx (exact)": for " 0.5 (0.5)", PixelWidth and
                    // ExactPixelWidth are 0.5 and HorizontalResolution is 25400 / 0.5 = 50800. A
                    // value without parentheses makes Substring throw.
                    case "YRESOLUTION":
                        {
                            int left = value.IndexOf('(');
                            int right = value.IndexOf(')');
                            info.PixelWidth = float.Parse(value.Substring(0, left).Trim(), CultureInfo.InvariantCulture);
                            string e = value.Substring(left + 1, right - left - 1);
                            info.ExactPixelWidth = float.Parse(e, CultureInfo.InvariantCulture);
                            info.HorizontalResolution = 25400 / info.ExactPixelWidth;
                        }
                        break;
                    case "XRESOLUTION":
                        {
                            int left = value.IndexOf('(');
                            int right = value.IndexOf(')');
                            info.PixelHeight = float.Parse(value.Substring(0, left).Trim(), CultureInfo.InvariantCulture);
                            string e = value.Substring(left + 1, right - left - 1);
                            info.ExactPixelHeight = float.Parse(e, CultureInfo.InvariantCulture);
                            info.VerticalResolution = 25400 / info.ExactPixelHeight;
                        }
                        break;
                    case "THUMB-NAIL-ZOOM":
                        info.ThumbNailZoom = int.Parse(value);
                        break;
                    // For "200 (µm)" the unit is Micro and Magnification is 200. An unknown unit
                    // raises InvalidDataException, and without parentheses the whole value is read
                    // as the number.
                    case "MAGNIFICATION":
                        {
                            info.DefaultUnit = Metric.Empty;
                            int left = value.IndexOf('(');
                            int right = value.IndexOf(')');
                            if (left != -1)
                            {
                                switch (value.Substring(left + 1, right - left - 1).Trim()) // Only values without following text are processed.
                                {
                                    case "A":
                                        info.DefaultUnit = Metric.Angstroem;
                                        break;
                                    case "nm":
                                        info.DefaultUnit = Metric.Nano;
                                        break;
                                    case "µm":
                                        info.DefaultUnit = Metric.Micro;
                                        break;
                                    case "mm":
                                        info.DefaultUnit = Metric.Milli;
                                        break;
                                    default:
                                        throw new InvalidDataException();
                                }
                                info.Magnification = int.Parse(value.Substring(0, left));
                            }
                            else // No unit specified, seems to work OK
                                info.Magnification = int.Parse(value);
                        }
                        break;
                    case "OFFSET":
                        info.Offset = int.Parse(value);
                        break;
                    case "OFFSET CORRECTION":
                        // YES in any casing counts as true; every other value is false.
                        info.OffsetAutoCorrection = (value.Trim().ToUpper() == "YES") ? true : false;
                        break;
                    case "GAIN":
                        info.Gain = int.Parse(value);
                        break;
                    case "LASER":
                        info.Laser = int.Parse(value);
                        break;
                    // The literal unsaved, in any casing, is stored as an empty name.
                    case "PARAMS":
                        info.ParamsFilename = value.Trim();
                        if (info.ParamsFilename.ToLower() == "unsaved")
                            info.ParamsFilename = "";
                        break;
                    case "FORMAT":
                        value = value.Trim();
                        if (value.Length == 0)
                            break; // no data, see "Sample microns/Test3.ipx"
                        else if (Char.IsDigit(value[0]))
                        {
                            int sep = value.IndexOf("  ");
                            string str_margins = value.Substring(0, sep);
                            String[] margins = str_margins.Split(' ');
                            if (margins.Length != 4)
                                throw new InvalidDataException();
                            info.FormatMargins = new Padding(
                                int.Parse(margins[0]),
                                int.Parse(margins[1]),
                                int.Parse(margins[2]),
                                int.Parse(margins[3])
                                );
                            info.FormatFilename = value.Substring(sep + 2);
                        }
                        else
                            info.FormatFilename = value;
                        break;
                    case "CHANNEL":
                        info.Channel = value.Trim();
                        break;
                    case "MICRON-MARK":
                        {
                            // The value has the form "x y width color / text": "10 20 3 255 / 5
                            // µm" gives position (10, 20), width 3, color 255 and text 5 µm.
                            string[] markAndText = value.Trim().Split('/');
                            string[] markFields = markAndText[0].Split(' ');
                            info.MicronMarkPosition = new Point(int.Parse(markFields[0]), int.Parse(markFields[1]));
                            info.MicronMarkWidth = int.Parse(markFields[2]);
                            info.MicronMarkColor = uint.Parse(markFields[3]);
                            info.MicronMarkText = markAndText[1].Trim();
                        } break;
                    case "DETAIL":
                        info.Detail = (value.Trim().ToUpper() == "YES") ? true : false;
                        break;
                    case "HL-COMBINE":
                        info.HlCombine = (value.Trim().ToUpper() == "YES") ? true : false;
                        break;
                    case "COMMENT":
                        throw new InvalidDataException();
                    // An unknown key stops a debug build at an assertion and is ignored otherwise.
                    default:
                        Debug.Fail("");
                        break;
                }
            }
            if (_headerLength == int.MaxValue) // No information recieved
                throw new InvalidDataException();

            // Rejects negative sizes and pixel widths outside 1 to 4 bytes, the widest that fits
            // the int each pixel is assembled into.
            if (_headerLength < 0 || info.Width < 0 || info.Height < 0 || _bytesPerPixel < 1 || _bytesPerPixel > sizeof(int))
                throw new InvalidDataException();

            // The pixel data must fit after the header, and the long product avoids overflow. For
            // 100 by 50 pixels at 2 bytes, 10000 bytes must follow the header.
            if ((long)info.Width * info.Height * _bytesPerPixel > this.Stream.Length - _headerLength)
                throw new InvalidDataException();

            return info;
        }

        /// <summary>
        /// Reads Height rows of Width pixels each, and a short row raises EndOfStreamException. The
        /// cast requires the image passed in to implement IGrayscaleImage.
        /// </summary>
        protected override void DecodeImageData(ImagingImage image, int no)
        {
            IGrayscaleImage gsImage = (IGrayscaleImage)image;
            BinaryReader reader = new BinaryReader(this.Stream);

            // Pixel data starts at the header length, a byte offset from the start of the file.
            this.Stream.Position = _headerLength; // Where data begins
            for (int y = 0; y < image.Height; y++)
            {
                byte[] bytes = reader.ReadBytes(image.Width * _bytesPerPixel);
                if (bytes.Length < image.Width * _bytesPerPixel)
                    throw new EndOfStreamException();
                int i = 0;
                for (int x = 0; x < image.Width; x++)
                {
                    int word = 0;
                    // Bytes are combined lowest first: 0x34 followed by 0x12 gives 0x1234.
                    for (int b = 0; b < _bytesPerPixel; b++)
                        word |= bytes[i++] << (8 * b);
                    gsImage.SetPixel(x, y, word);
                }
                // On the last row this reaches (Height - 1) * 100 / Height, so the loop leaves
                // Progress below 100.
                Progress = (y * 100) / image.Height;
            }
        }

        /// <summary>
        /// Reads one line and counts the characters taken. Code page 1252 has one byte per
        /// character, so the count is the file position of the text read, which the buffered
        /// Stream.Position is not.
        /// </summary>
        private string ReadLine()
        {
            var line = new System.Text.StringBuilder();
            int c;
            while ((c = _reader.Read()) != -1)
            {
                _textPosition++;
                if (c == '\n')
                    return line.ToString().TrimEnd('\r');
                line.Append((char)c);
            }
            return line.Length > 0 ? line.ToString() : null;
        }

        /// <summary>
        /// Reads from the current text position up to the header end, or the stream end if that
        /// comes first, and cuts the text at the first NUL. With a header of 512 and 300 characters
        /// already read, 212 characters are requested.
        /// </summary>
        protected string ReadComment()
        {
            long end = Math.Min((long)_headerLength, this.Stream.Length);
            // The comment runs from the text read so far to the header end.
            int count = (int)Math.Max(0L, end - _textPosition);
            char[] chbuffer = new char[count];
            _reader.ReadBlock(chbuffer, 0, count);
            int len = chbuffer.Length;
            for (int i = 0; i < chbuffer.Length; i++)
            {
                if (chbuffer[i] == 0)
                {
                    len = i;
                    break;
                }
            }
            return new String(chbuffer, 0, len);
        }
    }
}
