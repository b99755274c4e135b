/*
 * Stores an 8-bit grayscale image as one byte per pixel in a row-major Data array, where pixel (x,
 * y) sits at index y * Width + x with no row padding. Accessors read and write single pixels, runs
 * or rectangular regions, either as raw integers or as brightness scaled by Bound. The two
 * rendering methods copy a rectangle through a caller-supplied colour lookup table into a GDI+
 * Bitmap or a DibSection. FillBins counts pixel values into power-of-two histogram bins,
 * optionally filtered by a mask image.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Obroria.Imaging
{
    public class GrayscaleImage8Bps : GrayscaleImage<byte>
    {
        public GrayscaleImage8Bps()
            : this(0, 0)
        {
        }
        public GrayscaleImage8Bps(int width, int height) :
            base(8, width, height)
        {
        }

        public GrayscaleImage8Bps(Size size) :
            this(size.Width, size.Height)
        {
        }

        /// <summary>
        /// There is no bounds check beyond the array's own, so an x past the end of the row reads a
        /// pixel from the next row instead of throwing.
        /// </summary>
        public override float GetBrightness(int x, int y)
        {
            return (float)this.Data[y * this.Width + x] / (float)this.Bound;
        }
        public override float GetBrightness(Point p)
        {
            return (float)this.Data[p.Y * this.Width + p.X] / (float)this.Bound;
        }
        /// <summary>
        /// The assert fires only in debug builds; in release an out-of-range brightness goes
        /// straight into the byte cast. The product is truncated, so with a Bound of 255 a
        /// brightness of 0.5 stores 127.
        /// </summary>
        public override void SetBrightness(int x, int y, float brightness)
        {
            System.Diagnostics.Debug.Assert(brightness >= 0.0f && brightness <= 1.0f);
            this.Data[y * this.Width + x] = (byte)(brightness * this.Bound);
        }
        public override void SetBrightness(Point p, float brightness)
        {
            System.Diagnostics.Debug.Assert(brightness >= 0.0f && brightness <= 1.0f);
            this.Data[p.Y * this.Width + p.X] = (byte)(brightness * this.Bound);
        }

        public override int GetPixel(int x, int y)
        {
            return this.Data[y * this.Width + x];
        }
        public override int GetPixel(Point p)
        {
            return this.Data[p.Y * this.Width + p.X];
        }
        /// <summary>
        /// In an unchecked context the byte cast keeps only the low 8 bits, so 300 is stored as 44
        /// and -1 as 255.
        /// </summary>
        public override void SetPixel(int x, int y, int value)
        {
            this.Data[y * this.Width + x] = (byte)(value);
        }
        public override void SetPixel(Point p, int value)
        {
            this.Data[p.Y * this.Width + p.X] = (byte)(value);
        }
        /// <summary>
        /// Reads values.Length bytes contiguously from (x, y); a run longer than the rest of the
        /// row continues onto the following rows.
        /// </summary>
        public override void GetPixels(int x, int y, int[] values)
        {
            int offset = y * this.Width + x;
            int len = values.Length;
            for (int i = 0; i < len; i++)
                values[i] = this.Data[offset++];
        }

        /// <summary>
        /// Copies the region row by row into values with no gaps, so values needs at least
        /// roi.Width * roi.Height entries. After each row, step skips the pixels right of the
        /// region and left of it on the next row: with Width 10 and a 3 by 2 region at (2, 1),
        /// indices 12 to 14 are read, offset becomes 15 + 7 = 22, then 22 to 24 are read.
        /// </summary>
        public override void GetPixels(RegionOfInterest roi, int[] values)
        {
            int iv = 0;
            int offset = roi.Y * this.Width + roi.X;
            int step = this.Width - roi.Width;
            int w = roi.Width;
            int h = roi.Height;

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                    values[iv++] = this.Data[offset++];
                offset += step;
            }
        }
        /// <summary>
        /// Mirror of GetPixels(int, int, int[]), with each value cut to its low byte as in
        /// SetPixel.
        /// </summary>
        public override void SetPixels(int x, int y, int[] values)
        {
            int offset = y * this.Width + x;
            int len = values.Length;
            for (int i = 0; i < len; i++)
                this.Data[offset++] = (byte)values[i];
        }
        protected override int ToInt32(byte value)
        {
            return value;
        }

        /// <summary>
        /// Locks only the destination rectangle as 32-bit ARGB and fills it one scanline at a time.
        /// Each source byte indexes lut directly, so lut needs an entry for every byte value that
        /// occurs, up to 256 entries.
        /// </summary>
        protected override void ToBitmapCore(int imgX, int imgY, int width, int height, Bitmap bmp, int bmpX, int bmpY, int[] lut)
        {
            BitmapData bData = bmp.LockBits(
                new Rectangle(bmpX, bmpY, width, height),
                ImageLockMode.WriteOnly,
                PixelFormat.Format32bppArgb);

            int[] arr = new int[width];
            int stride = bData.Stride;
            long p = bData.Scan0.ToInt64();

            // write pixel
            for (int y = 0; y < height; y++)
            {
                int offset = (imgY + y) * this.Width + imgX;
                for (int x = 0; x < width; x++)
                {
                    // to 32bpp, store as ARGB
                    arr[x] = lut[this.Data[offset++]];
                }
                // Each row is copied on its own, and p advances by Stride, because a bitmap
                // scanline can be longer than width pixels.
                Marshal.Copy(arr, 0, new System.IntPtr(p), width);
                p += stride;
            }
            bmp.UnlockBits(bData);
        }

        /// <summary>
        /// Writes straight into the DibSection's pixel memory, which this code treats as rows of
        /// bmp.Width ints with no padding; pbmp starts at (bmpX, bmpY). Source overwrites each
        /// destination pixel with its lut colour, Or combines the colour bitwise with the pixel
        /// already there, and any other operation throws. Neither rectangle is bounds-checked.
        /// </summary>
        protected override unsafe void ToDibSectionCore(int imgX, int imgY, int width, int height, Obroria.Drawing.DibSection bmp, int bmpX, int bmpY, int[] lut, Obroria.Drawing.MergeOperation op)
        {
            // Prepare
            int imgW = this.Width;
            int bmpW = bmp.Width;
            int* pbmp = (int*)bmp.RawData.ToPointer() + bmpY * bmpW + bmpX;
            int* p;

            // write pixel
            switch (op)
            {
                case Drawing.MergeOperation.Source:
                    for (int y = 0; y < height; y++)
                    {
                        // imgY is advanced after each use so the source row moves in step with y.
                        int offset = imgY++ * imgW + imgX;
                        p = pbmp + y * bmpW;
                        for (int x = 0; x < width; x++, p++)
                        {
                            // to 32bpp, store as ARGB
                            *p = lut[this.Data[offset++]];
                        }
                    }
                    break;
                case Drawing.MergeOperation.Or:
                    for (int y = 0; y < height; y++)
                    {
                        int offset = imgY++ * imgW + imgX;
                        p = pbmp + y * bmpW;
                        for (int x = 0; x < width; x++, p++)
                        {
                            // to 32bpp, store as ARGB
                            *p |= lut[this.Data[offset++]];
                        }
                    }
                    break;
                default:
                    throw new System.InvalidOperationException();
            }
        }
        /// <summary>
        /// Counts pixels in rows yStart to yStart + height - 1 and columns roi.X to roi.X +
        /// roi.Width - 1, so a caller can fill the bins for one band of the region at a time.
        /// </summary>
        protected override void FillBins(int[] bins, int yStart, int height, RegionOfInterest roi)
        {
            if (roi.Mask != null && !(roi.Mask is GrayscaleImage<byte>))
                throw new System.NotSupportedException();
            GrayscaleImage8Bps mask = (GrayscaleImage8Bps)roi.Mask;
            // shift maps each pixel to its bin by dropping low bits: with SampleResolution 8 and
            // 64 bins, binPower is 6 and shift is 2, so value 200 lands in bin 50. A bin count
            // that is not a power of two is rounded down by this cast.
            int binPower = (int)System.Math.Log(bins.Length, 2);
            int shift = (int)this.SampleResolution - binPower;

            int x = roi.X;
            int w = roi.Width;
            int maxX = x + w;

            int maxY = yStart + height;
            if (mask == null)
            {
                for (int y = yStart; y < maxY; y++)
                {
                    int offset = y * Width + x;
                    for (int wx = x; wx < maxX; wx++)
                        bins[this.Data[offset++] >> shift]++;
                }
            }
            else
            {
                // The mask index is (y - roi.Y) * roi.Width plus the column offset, so the mask
                // must be roi.Width wide with its first row matching roi.Y. A nonzero mask byte
                // includes the pixel.
                int my = roi.Y;
                for (int y = yStart; y < maxY; y++)
                {
                    int offset = y * Width + x;
                    int moy = (y - my) * w;
                    for (int wx = 0; wx < w; wx++)
                    {
                        if (mask.Data[moy++].CompareTo((byte)0) != 0)
                            bins[this.Data[offset] >> shift]++;
                        offset++;
                    }
                }
            }
        }
    }
}
