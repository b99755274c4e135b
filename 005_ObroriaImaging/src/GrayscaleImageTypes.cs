/*
 * Grayscale images that keep their samples in a flat row-major Data array, plus two concrete forms
 * that store 16-bit samples as ushort and 31-bit samples as int. The generic base gives integer
 * pixel access, brightness scaled by the largest sample value, and conversion to another
 * resolution by bit shifts. It also renders through a lookup table into a Bitmap or DibSection and
 * splits an image into interleaved halves. Format conversion and DibSection rendering split their
 * rows into bands: the thread pool takes all bands but the last, and the calling thread does the
 * last band itself and then waits on an event for the others. The concrete classes replace the
 * per-pixel virtual calls with direct array access and fill histogram bins for statistics.
 */
using System;
using System.Collections.Generic;
using Obroria.Drawing;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;

namespace Obroria.Imaging
{
    // ReSharper disable ConvertPropertyToExpressionBody
    public abstract class GrayscaleImage<T> : GrayscaleImageBase<T>, IGrayscaleImage where T : struct, IComparable, IComparable<T>, IConvertible
    {
        #region Fields

        private int _maxValue;
        private int _minValue;

        /// <summary>
        /// Largest sample value for the resolution, used to scale brightness to and from 0..1.
        /// </summary>
        protected readonly int Bound;

        #endregion


        #region Abstract methods

        /// <summary>
        /// Turns a stored sample into an int so it can index the lookup table in the shared
        /// rendering code.
        /// </summary>
        protected abstract int ToInt32(T value);

        #endregion


        #region Virtual methods

        public abstract int GetPixel(int x, int y);
        public abstract int GetPixel(Point p);
        public abstract void SetPixel(int x, int y, int value);
        public abstract void SetPixel(Point p, int value);

        public abstract void GetPixels(int x, int y, int[] values);
        public abstract void GetPixels(RegionOfInterest roi, int[] values);

        public abstract void SetPixels(int x, int y, int[] values);

        #endregion


        #region Constructor

        protected GrayscaleImage(int bitsPerSample, int width, int height)
            : base((SampleResolution) bitsPerSample, width, height)
        {
            // For 16 bits this is 65535 and for 31 bits 2147483647; the range then starts as the
            // full 0..Bound.
            Bound = (int) ((1L << bitsPerSample) - 1);
            MinValue = 0;
            MaxValue = Bound;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Each setter stores the value here and also passes it to the base class property, so both
        /// copies stay equal; the value is not checked against Bound.
        /// </summary>
        public int MinValue
        {
            get { return _minValue; }
            set
            {
                _minValue = value;
                base.MinValue = value;
            }
        }

        public int MaxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                base.MaxValue = value;

            }
        }

        #endregion


        /// <summary>
        /// Iterates lazily, so the scan runs only as the caller enumerates, and yields coordinates
        /// row by row for every sample equal to value.
        /// </summary>
        public virtual IEnumerable<Point> GetPoints(T value)
        {
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0, offset = y * Width; x < Width; x++)
                {
                    if (Data[offset++].CompareTo(value) == 0)
                        yield return new Point(x , y);
                }
            }
        }


        #region Method overrides

        /// <summary>
        /// Brightness is scaled by Bound and truncated, so 0.5 at 16 bits gives 32767; the range
        /// check is only a debug assertion.
        /// </summary>
        public override void SetBrightness(int x, int y, float brightness)
        {
            System.Diagnostics.Debug.Assert(brightness >= 0 && brightness <= 1);
            SetPixel(x, y, (int) (brightness*Bound));
        }

        public override float GetBrightness(int x, int y)
        {
            return GetPixel(x, y)/(float) Bound;
        }

        public override ImagingImageStatistics GetStatistics(RegionOfInterest roi)
        {
            return new GrayscaleImageStatistics(this, roi);
        }

        #endregion


        #region ConvertFormat

        public override ImagingImage ConvertFormat(ImagingImage destination)
        {
            if (destination == null)
                throw new ArgumentNullException();

            IGrayscaleImage image = destination as IGrayscaleImage;

            // A destination that is not grayscale, or whose resolution is outside One..ThirtyTwo,
            // goes to the base conversion.
            if (image == null || destination.SampleResolution < SampleResolution.One || destination.SampleResolution > SampleResolution.ThirtyTwo)
                return base.ConvertFormat(destination);

            destination.Resize(Width, Height);

            // With a height of 10 and 4 threads, each band is 2 rows; the pool converts rows 0-1,
            // 2-3 and 4-5, and this thread converts rows 6-9, because the last band takes the
            // remainder.
            int threadCount = Math.Min(Height, DefaultThreadCount);
            int partitionHeight = Height / threadCount;

            // ReSharper disable once InconsistentNaming
            int done = threadCount - 1;

            ManualResetEvent mre = null;

            if (threadCount > 1)
            {
                mre = new ManualResetEvent(false);
                for (int i = 0; i < threadCount - 1; i++)
                {
                    // Copied into a variable declared inside the loop, so each delegate keeps its
                    // own start row instead of sharing the loop counter.
                    int parameter = i * partitionHeight;
                    ThreadPool.QueueUserWorkItem(
                        delegate
                        {
                            ConvertBitsPerSampleCore(image, parameter, partitionHeight);
                            if (Interlocked.Decrement(ref done) == 0)
                                mre.Set();
                        });
                }
            }


            int lastOffset = (threadCount - 1)*partitionHeight;

            ConvertBitsPerSampleCore(image, lastOffset, Height - lastOffset);

            // Only reached after this thread finishes its own band; the wait makes sure every
            // queued band has also been written before the destination is returned.
            if (mre != null)
            {
                mre.WaitOne();
                mre.Close();
            }

            return destination;
        }

        /// <summary>
        /// Widens by shifting left and narrows by shifting right by the difference in bits, so
        /// 65535 at 16 bits becomes 255 at 8 bits, and 255 at 8 bits becomes 65280 at 16 bits.
        /// </summary>
        protected virtual void ConvertBitsPerSampleCore(IGrayscaleImage newImage, int yStart, int height)
        {
            int s = (int) newImage.SampleResolution;
            int bpsDiff = Math.Abs(s - (int) SampleResolution);
            int width = Width;
            int end = yStart + height;

            if (s > (int) SampleResolution)
            {
                for (int y = yStart; y < end; y++)
                    for (int x = 0; x < width; x++)
                        newImage.SetPixel(x, y, GetPixel(x, y) << bpsDiff);
            }
            else
            {
                for (int y = yStart; y < end; y++)
                    for (int x = 0; x < width; x++)
                        newImage.SetPixel(x, y, GetPixel(x, y) >> bpsDiff);
            }
        }

        #endregion


        #region ToBitmap

        /// <summary>
        /// Only 32-bit RGB or ARGB bitmaps are accepted. The table is read once, before any pixels
        /// are written.
        /// </summary>
        public void ToBitmap(int imgX, int imgY, int width, int height,
            Bitmap bmp, int bmpX, int bmpY, LookUpTable lut)
        {
            if (lut == null)
                throw new ArgumentNullException();
            ValidateToBitmapArguments(imgX, imgY, width, height, bmp, bmpX, bmpY);

            if (bmp.PixelFormat != PixelFormat.Format32bppRgb && bmp.PixelFormat != PixelFormat.Format32bppArgb)
                throw new NotSupportedException("PixelFormat not supported");

            if (width == 0 || height == 0)
                return;


            int[] colors = lut.GetTable();


            ToBitmapCore(imgX, imgY, width, height, bmp, bmpX, bmpY, colors);
        }

        public void ToBitmap(Bitmap bmp, LookUpTable lut)
        {
            ToBitmap(0, 0, Width, Height, bmp, 0, 0, lut);
        }

        public Bitmap ToBitmap(int imgX, int imgY, int width, int height,
            int bmpX, int bmpY, LookUpTable lut)
        {
            // The new bitmap is just large enough to hold the region at (bmpX, bmpY); anything
            // left of or above that region is not written.
            Bitmap bmp = new Bitmap(bmpX + width, bmpY + height, PixelFormat.Format32bppRgb);
            ToBitmap(imgX, imgY, width, height, bmp, bmpX, bmpY, lut);
            return bmp;
        }

        public Bitmap ToBitmap(LookUpTable lut)
        {
            return ToBitmap(0, 0, Width, Height, 0, 0, lut);
        }

        /// <summary>
        /// Locks only the target rectangle. Each row is mapped through the table into a buffer and
        /// then copied to bitmap memory. The table is indexed directly by sample value, so it needs
        /// an entry for every value that occurs.
        /// </summary>
        protected virtual void ToBitmapCore(int imgX, int imgY, int width, int height,
            Bitmap bmp, int bmpX, int bmpY, int[] lut)
        {
            // Both accepted formats use 32 bits per pixel, so locking as ARGB gives the same
            // memory layout either way.
            BitmapData data = bmp.LockBits(new Rectangle(bmpX, bmpY, width, height),
                ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            int[] line = new int[width];
            int scanLength = data.Stride;
            long curPos = data.Scan0.ToInt64();

            for (int y = 0; y < height; y++, imgY++)
            {
                int offset = imgY*Width + imgX;

                for (int x = 0; x < width; x++)
                    line[x] = lut[ToInt32(Data[offset++])];

                Marshal.Copy(line, 0, new IntPtr(curPos), width);

                // Moves by Stride, not by width, because bitmap rows can be padded past their
                // pixels.
                curPos += scanLength;
            }

            bmp.UnlockBits(data);
        }

        #endregion


        #region ToDibSection

        #region Calls

        /// <summary>
        /// These overloads fill in the defaults: the whole image, origin 0, and
        /// MergeOperation.Copy.
        /// </summary>
        public void ToDibSection(int imgX, int imgY, int width, int height,
            DibSection bmp, int bmpX, int bmpY, LookUpTable lut)
        {
            ToDibSection(imgX, imgY, width, height, bmp, bmpX, bmpY, lut, MergeOperation.Copy);
        }

        public void ToDibSection(Rectangle imgRectangle, DibSection bmp, Point bmpLocation, LookUpTable lut)
        {
            ToDibSection(imgRectangle.X, imgRectangle.Y, imgRectangle.Width, imgRectangle.Height, bmp, bmpLocation.X, bmpLocation.Y, lut);
        }

        public void ToDibSection(DibSection bmp, LookUpTable lut)
        {
            ToDibSection(0, 0, Width, Height, bmp, 0, 0, lut);
        }

        public DibSection ToDibSection(int imgX, int imgY, int width, int height,
            int bmpX, int bmpY, LookUpTable lut)
        {
            DibSection bmp = new DibSection(bmpX + width, bmpY + height);
            ToDibSection(imgX, imgY, width, height, bmp, bmpX, bmpY, lut);
            return bmp;
        }

        public DibSection ToDibSection(LookUpTable lut)
        {
            return ToDibSection(0, 0, Width, Height, 0, 0, lut);
        }

        #endregion

        public void ToDibSection(Rectangle imgRectangle, DibSection bmp, Point bmpLocation, LookUpTable lut, MergeOperation op)
        {
            ToDibSection(imgRectangle.X, imgRectangle.Y, imgRectangle.Width, imgRectangle.Height, bmp, bmpLocation.X, bmpLocation.Y, lut, op);
        }

        public void ToDibSection(DibSection bmp, LookUpTable lut, MergeOperation op)
        {
            ToDibSection(0, 0, Width, Height, bmp, 0, 0, lut, op);
        }

        public void ToDibSection(int imgX, int imgY, int width, int height, DibSection bmp, int bmpX, int bmpY, LookUpTable lut, MergeOperation op)
        {
            ValidateToDibSectionArguments(imgX, imgY, width, height, bmp, bmpX, bmpY);
            if (lut == null) throw new ArgumentNullException();
            // Returning here keeps threadCount from being zero, which would make the band division
            // below divide by zero.
            if (height == 0) return;

            int[] colors = lut.GetTable();


            int threadCount = Math.Min(height, DefaultThreadCount);
            int partitionHeight = height/threadCount;

            int done = threadCount - 1;
            ManualResetEvent mre = null;
            
            if (threadCount > 1)
            {
                mre = new ManualResetEvent(false);
                for (int i = 0; i < threadCount - 1; i++)
                {
                    // Each band is offset by the same number of rows in both the image and the
                    // bitmap, so the source and target rows stay lined up.
                    int parameter = i*partitionHeight;
                    ThreadPool.QueueUserWorkItem(
                        param => {
                            ToDibSectionCore(
                                imgX, imgY + parameter, width, partitionHeight,
                                bmp, bmpX, bmpY + parameter, colors, op);
                            if (Interlocked.Decrement(ref done) == 0)
                                mre.Set();
                        });
                }
            }


            int lastOffset = (threadCount-1)*partitionHeight;
            ToDibSectionCore(imgX, imgY + lastOffset, width, (height - lastOffset),
                bmp, bmpX, bmpY + lastOffset, colors, op);
            
            if (mre != null)
            {
                mre.WaitOne();
                mre.Close();
            }
        }


        /// <summary>
        /// Copy overwrites each target row. AlphaBlend first reads the existing row and combines
        /// the table colors into it with a bitwise OR. The source row step is this image's Width.
        /// </summary>
        protected virtual void ToDibSectionCore(int imgX, int imgY, int width, int height,
            DibSection bmp, int bmpX, int bmpY, int[] lut, MergeOperation op)
        {
            int[] line = new int[width];
            int scanLength = Width;

            switch (op)
            {
                case MergeOperation.Copy:
                    for (int y = 0; y < height; y++)
                    {
                        int offset = imgY++*scanLength + imgX;

                        for (int x = 0; x < width; x++)
                            line[x] = lut[ToInt32(Data[offset++])];

                        bmp.SetLine(bmpX, bmpY + y, line);
                    }
                    break;

                case MergeOperation.AlphaBlend:
                    for (int y = 0; y < height; y++)
                    {
                        bmp.GetLine(bmpX, bmpY + y, ref line);

                        int offset = imgY++*scanLength + imgX;

                        for (int x = 0; x < width; x++)
                            line[x] |= lut[ToInt32(Data[offset++])];

                        bmp.SetLine(bmpX, bmpY + y, line);
                    }
                    break;

                default:
                    throw new InvalidOperationException();
            }
        }

        #endregion

        #region SplitImage
        /// <summary>
        /// Even columns go to the first image and odd columns to the second, each at x/2. A width
        /// of 5 gives two images 2 wide, and column 4 is dropped. The one column buffer is reused
        /// for every column.
        /// </summary>
        public IGrayscaleImage[] SplitImageInterleavedVertical()
        {
            // An odd final column is dropped; this image keeps its size.
            int width = Width - Width%2;
            var image = new[]
            {
                (GrayscaleImage<T>) CreateFromTemplate(this, new Size(width/2, Height)),
                (GrayscaleImage<T>) CreateFromTemplate(this, new Size(width/2, Height))
            };

            T[] column = new T[Height];
            for (int x = 0; x < width; x += 2)
            {
                GetColumn(x, 0, column);
                image[0].SetColumn(x/2, 0, column);
                GetColumn(x + 1, 0, column);
                image[1].SetColumn(x/2, 0, column);
            }
            return image;
        }

        public IGrayscaleImage[] SplitImageInterleavedHorizontal()
        {
            // An odd final row is dropped; this image keeps its size.
            int height = Height - Height%2;
            var image = new[]
            {
                (GrayscaleImage<T>) CreateFromTemplate(this, new Size(Width, height/2)),
                (GrayscaleImage<T>) CreateFromTemplate(this, new Size(Width, height/2))
            };

            // Even rows go to the first image and odd rows to the second, each at half the y
            // position.
            for (int y = 0; y < height; y++)
                Array.Copy(Data, y*Width, image[y%2].Data, (y/2)*Width, Width);
            return image;
        }
        #endregion
    }


    /// <summary>
    /// Stores samples as ushort. The overrides read and write Data directly instead of going
    /// through the virtual pixel calls; SetPixel casts to ushort, so 65536 is stored as 0.
    /// </summary>
    public class GrayscaleImage16Bps : GrayscaleImage<ushort>
    {
        public GrayscaleImage16Bps() : this(0, 0) { }
        public GrayscaleImage16Bps(int width, int height) : base(16, width, height) { }
        public GrayscaleImage16Bps(Size size) : this(size.Width, size.Height) { }

        
        #region Virtual overrides

        public override void SetBrightness(int x, int y, float brightness)
        {
            System.Diagnostics.Debug.Assert(brightness >= 0 && brightness <= 1);
            // Casting to ushort truncates the fraction, so 1.0 gives 65535.
            Data[y*Width + x] = (ushort) (brightness*Bound);
        }

        public override void SetBrightness(Point p, float brightness)
        {
            System.Diagnostics.Debug.Assert(brightness >= 0 && brightness <= 1);
            Data[p.Y*Width + p.X] = (ushort) (brightness*Bound);
        }

        public override float GetBrightness(int x, int y)
        {
            return Data[y*Width + x]/(float) Bound;
        }

        public override float GetBrightness(Point p)
        {
            return Data[p.Y*Width + p.X]/(float) Bound;
        }

        public override int GetPixel(int x, int y)
        {
            return Data[y * Width + x];
        }

        public override int GetPixel(Point p)
        {
            return Data[p.Y * Width + p.X];
        }

        public override void SetPixel(int x, int y, int value)
        {
            Data[y*Width + x] = (ushort) value;
        }

        public override void SetPixel(Point p, int value)
        {
            Data[p.Y*Width + p.X] = (ushort) value;
        }


        /// <summary>
        /// Reads values.Length samples in memory order from (x, y), running on into the next rows
        /// once past the right edge.
        /// </summary>
        public override void GetPixels(int x, int y, int[] values)
        {
            int offset = y*Width + x;
            int length = values.Length;
            for (int i = 0; i < length; i++)
                values[i] = Data[offset++];
        }

        public override void GetPixels(RegionOfInterest roi, int[] values)
        {
            int valuesIndex = 0;
            int sourceIndex = roi.Y*Width + roi.X;
            // Samples to skip after each ROI row to reach the ROI's left edge in the next row;
            // with Width 100 and an ROI 20 wide, that is 80. The values array is filled densely,
            // ROI width times ROI height.
            int add = Width - roi.Width;
            int width = roi.Width;

            for (int y0 = roi.Height, y = 0; y < y0; y++)
            {
                for (int x = 0; x < width; x++)
                    values[valuesIndex++] = Data[sourceIndex++];
                sourceIndex += add;
            }
        }

        public override void SetPixels(int x, int y, int[] values)
        {
            int offset = y*Width + x;
            int length = values.Length;
            for (int i = 0; i < length; i++)
                Data[offset++] = (ushort) values[i];
        }

        /// <summary>
        /// Writes down one column, stepping Width samples for each value. It throws if the values
        /// would run past the bottom row or if x is past the last column.
        /// </summary>
        public void SetColumn(int x, int y, int[] values)
        {
            int offset = y * Width + x;
            int length = values.Length;

            if (y + length > Height)
                throw new ArgumentOutOfRangeException();
            if (x >= Width)
                throw new ArgumentOutOfRangeException();

            for (int i = 0; i < length; i++)
            {
                Data[offset] = (ushort) values[i];
                offset += Width;
            }
        }
        #endregion


        protected override int ToInt32(ushort value)
        {
            return value;
        }

        protected override void ToBitmapCore(int imgX, int imgY, int width, int height,
            Bitmap bmp, int bmpX, int bmpY, int[] lut)
        {
            BitmapData data = bmp.LockBits(new Rectangle(bmpX, bmpY, width, height),
                ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            int[] line = new int[width];
            int scanLength = data.Stride;
            long curPos = data.Scan0.ToInt64();

            for (int y = 0; y < height; y++, imgY++)
            {
                int offset = imgY*Width + imgX;

                for (int x = 0; x < width; x++)
                    line[x] = lut[Data[offset++]];

                Marshal.Copy(line, 0, new IntPtr(curPos), width);

                curPos += scanLength;
            }

            bmp.UnlockBits(data);
        }

        /// <summary>
        /// Writes straight into the DibSection's pixel memory and treats its rows as bmp.Width ints
        /// apart. The Copy and AlphaBlend paths match the generic version, but without the row
        /// buffer or the GetLine and SetLine calls.
        /// </summary>
        protected override unsafe void ToDibSectionCore(int imgX, int imgY, int width, int height,
            DibSection bmp, int bmpX, int bmpY, int[] lut, MergeOperation op)
        {

            int scanLength = Width;
            int bmpWidth = bmp.Width;
            int* firstPixelRaw = (int*) bmp.RawData.ToPointer() + bmpY*bmpWidth + bmpX;

            switch (op)
            {
                case MergeOperation.Copy:
                {
                    for (int y = 0; y < height; y++)
                    {
                        int offset = imgY++*scanLength + imgX;
                        int* dest = firstPixelRaw + y*bmpWidth;
                        int x = 0; 
                        for (; x < width; x++, dest++)                
                            *dest = lut[Data[offset++]];
                    }
                    break;
                }

                case MergeOperation.AlphaBlend:
                {
                    for (int y = 0; y < height; y++)
                    {
                        int offset = imgY++*scanLength + imgX;
                        int* dest = firstPixelRaw + y*bmpWidth;
                        int x = 0;
                        for (; x < width; x++, dest++)
                            *dest |= lut[Data[offset++]];
                    }
                    break;
                }

                default:
                    throw new InvalidOperationException();
            }
        }


        /// <summary>
        /// Writes one byte per pixel, the high 8 bits of each sample, so 65535 becomes 255 and 300
        /// becomes 1. Target rows are bmp.Width bytes rounded up to a multiple of 4, so a width of
        /// 10 steps 12 bytes per row.
        /// </summary>
        public unsafe void ToIndexedDibSection(int imgX, int imgY, int width, int height,
            IndexedDibSection bmp, int bmpX, int bmpY, int maxValue)
        {
            int scanLength = Width;
            int bmpWidth = bmp.Width;
            if (bmp.Width % 4 > 0)
            {
                bmpWidth = bmpWidth + (4 - bmp.Width % 4);
            }
            byte* firstPixelRaw = (byte*)bmp.RawData.ToPointer() + bmpY * bmpWidth + bmpX;

            for (int y = 0; y < height; y++)
            {
                int offset = imgY++ * scanLength + imgX;
                byte* dest = firstPixelRaw + y * bmpWidth;
                int x = 0;
                for (; x < width; x++, dest++)
                    *dest = (byte)(Data[offset++] >> 8);
            }
        }

        /// <summary>
        /// Counts the samples of rows yStart to yStart+height-1, within the ROI's columns, into
        /// bins. The bin index is the sample shifted right by the resolution minus log2 of the bin
        /// count, so 256 bins at 16 bits use a shift of 8 and 65535 lands in bin 255.
        /// </summary>
        protected override void FillBins(int[] bins, int yStart, int height, RegionOfInterest roi)
        {
            if (roi.Mask != null && !(roi.Mask is GrayscaleImage<ushort>))
                throw new NotSupportedException();
            GrayscaleImage16Bps mask = (GrayscaleImage16Bps) roi.Mask;

            int binShift = (int)Math.Log(bins.Length, 2);
            int diffShift = (int) SampleResolution - binShift;

            int x1 = roi.X;
            int width = roi.Width;
            int x2 = x1 + width;
            int end = yStart + height;

            if (mask == null)
            {
                for (int y = yStart; y < end; y++)
                {
                    int offset = y * Width + x1;
                    for (int x = x1; x < x2; x++) bins[Data[offset++] >> diffShift]++;
                }
            }
            else
            {
                // The mask covers only the ROI, so its row index is measured from roi.Y and its
                // rows are ROI-width apart; a pixel is counted only when its mask sample does not
                // compare equal to zero.
                int startOffset = roi.Y;

                for (int y = yStart; y < end; y++)
                {
                    int offset = y * Width + x1;

                    int mOffset = (y - startOffset)*width;
                    for (int x = 0; x < width; x++)
                    {
                        if (mask.Data[mOffset++].CompareTo(0) != 0)
                            bins[Data[offset] >> diffShift]++;
                        offset++;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Stores 31-bit samples in int, so the full range 0..2147483647 fits without reaching the sign
    /// bit.
    /// </summary>
    public class GrayscaleImage31Bps : GrayscaleImage<int>
    {
        public GrayscaleImage31Bps() : this(0, 0) { }

        public GrayscaleImage31Bps(int width, int height)
            : base(31, width, height)
        {
        }

        public GrayscaleImage31Bps(Size size)
            : this(size.Width, size.Height)
        {
        }

        /// <summary>
        /// Lets a derived class pick another sample resolution while keeping int storage.
        /// </summary>
        protected GrayscaleImage31Bps(int sampleResolution, int width, int height)
            : base(sampleResolution, width, height)
        {
        }

        public override float GetBrightness(int x, int y)
        {
            return Data[y*Width + x]/(float) Bound;
        }

        public override float GetBrightness(Point p)
        {
            return Data[p.Y*Width + p.X]/(float) Bound;
        }

        public override void SetBrightness(int x, int y, float brightness)
        {
            System.Diagnostics.Debug.Assert(brightness >= 0 && brightness <= 1);
            // The multiply is done in double because a float cannot hold 2147483647 exactly; 1.0
            // times Bound in float rounds to 2147483648, which is outside the int range.
            Data[y*Width + x] = (int) (brightness*(double) Bound);
        }

        public override void SetBrightness(Point p, float brightness)
        {
            System.Diagnostics.Debug.Assert(brightness >= 0 && brightness <= 1);
            Data[p.Y*Width + p.X] = (int) (brightness*(double) Bound);
        }

        public override int GetPixel(int x, int y)
        {
            return Data[y*Width + x];
        }

        public override int GetPixel(Point p)
        {
            return Data[p.Y*Width + p.X];
        }

        public override void SetPixel(int x, int y, int value)
        {
            Data[y*Width + x] = value;
        }

        public override void SetPixel(Point p, int value)
        {
            Data[p.Y*Width + p.X] = value;
        }


        public override void GetPixels(int x, int y, int[] values)
        {
            int offset = y*Width + x;
            int length = values.Length;
            for (int i = 0; i < length; i++)
                values[i] = Data[offset++];
        }

        public override void GetPixels(RegionOfInterest roi, int[] values)
        {
            int valuesIndex = 0;
            int sourceIndex = roi.Y*Width + roi.X;
            int add = Width - roi.Width;
            int width = roi.Width;

            for (int y0 = roi.Height, y = 0; y < y0; y++)
            {
                for (int x = 0; x < width; x++)
                    values[valuesIndex++] = Data[sourceIndex++];
                sourceIndex += add;
            }
        }

        public override void SetPixels(int x, int y, int[] values)
        {
            int offset = y*Width + x;
            int length = values.Length;
            for (int i = 0; i < length; i++)
                Data[offset++] = values[i];
        }

        /// <summary>
        /// Uses statistics made for 31-bit data instead of the general grayscale statistics.
        /// </summary>
        public override ImagingImageStatistics GetStatistics(RegionOfInterest roi)
        {
            return new GrayscaleImage31BpsStatistics(this, roi);
        }

        protected override int ToInt32(int value)
        {
            return value;
        }

        /// <summary>
        /// Bins the same way as the 16-bit form; with 256 bins the shift is 23, so 2147483647 lands
        /// in bin 255.
        /// </summary>
        protected override void FillBins(int[] bins, int yStart, int height, RegionOfInterest roi)
        {
            if (roi.Mask != null && !(roi.Mask is GrayscaleImage<int>))
                throw new NotSupportedException();
            GrayscaleImage31Bps mask = (GrayscaleImage31Bps) roi.Mask;

            int binShift = (int)Math.Log(bins.Length, 2);
            int diffShift = (int) SampleResolution - binShift;

            int x1 = roi.X;
            int width = roi.Width;
            int x2 = x1 + width;
            int end = yStart + height;

            if (mask == null)
            {
            for (int y = yStart; y < end; y++)
            {
                int offset = y*Width + x1;
                for (int x = x1; x < x2; x++) bins[Data[offset++] >> diffShift]++;
            }
        }
            else
            {
                int startOffset = roi.Y;

                for (int y = yStart; y < end; y++)
                {
                    int offset = y * Width + x1;

                    int mOffset = (y - startOffset)*width;
                    for (int x = 0; x < width; x++)
                    {
                        if (mask.Data[mOffset++].CompareTo(0) != 0)
                            bins[Data[offset] >> diffShift]++;
                        offset++;
                    }
                }
            }
        }
    }
}
