using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;

using UInt8 = System.Byte;
using UInt16 = System.UInt16;
using UInt32 = System.UInt32;

using Int8 = System.SByte;
using Int16 = System.Int16;
using Int32 = System.Int32;

using Single = System.Single;
using Double = System.Double;

namespace Obroria.Imaging
{
    /// <summary>
    /// Base class for grayscale image implementations.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class GrayscaleImageBase<T> : ImagingImage<T>, IGrayscaleImageBase
        where T : struct, IComparable, IComparable<T>, IConvertible
    {
        /// <summary>
        /// A grayscale image always has exactly one channel, so derived types pass only the sample
        /// resolution and size.
        /// </summary>
        protected GrayscaleImageBase(SampleResolution sampleResolution, Int32 width, Int32 height) : base(1, sampleResolution, width, height) { }
        #region Safe

        /// <summary>
        /// Serialises Bitmap.Clone, LockBits and UnlockBits across the worker threads of
        /// CopyFromBitmap, since several partitions touch the same source bitmap at once.
        /// </summary>
        private readonly Object CloneBitmapLock = new Object();
        /// <summary>
        /// Gets the internal image data represented as a flattened array of type T.
        /// </summary>
        public T[] RawData { get { return this.Data; } }


        #endregion

        #region Brightness (Grayscale)
        /// <summary>
        /// Retrieves the brightness (gray-scale level) of the specified pixel.
        /// The brightness is a value in the range [0,1]
        /// </summary>
        /// <param name="x">The x-coordinate</param>
        /// <param name="y">The y-coordinate</param>
        /// <returns></returns>
        public abstract float GetBrightness(int x, int y);

        /// <summary>
        /// Retrieves the brightness (gray-scale level) of the specified pixel.
        /// The brightness is a value in the range [0,1]
        /// </summary>
        /// <param name="p">The pixel location.</param>
        /// <returns></returns>
        public abstract float GetBrightness (Point p);

        /// <summary>
        /// Sets the brightness (gray-scale level) of the specified pixel and marks the image as modified. 
        /// The brightness value must be in the range [0,1]
        /// </summary>
        /// <param name="x">The x-coordinate.</param>
        /// <param name="y">The y-coordinate.</param>
        /// <param name="brightness">The brightness (gray-scale level).</param>
        public abstract void SetBrightness (int x, int y, float brightness);

        /// <summary>
        /// Sets the brightness (gray-scale level) of the specified pixel and marks the image as modified. 
        /// The brightness value must be in the range [0,1]
        /// </summary>
        /// <param name="p">The pixel location.</param>
        /// <param name="brightness">The brightness (gray-scale level).</param>
        public abstract void SetBrightness (Point p, float brightness);
        #endregion
        #region SetPixels
        /// <summary>
        /// Sets a linear array of pixels.
        /// </summary>
        /// <param name="x">The x-coordinate of the start of the linear array.</param>
        /// <param name="y">The y-coordinate of the start of the linear array.</param>
        /// <param name="values">The row of pixels to set.</param>
        public void SetPixels (int x, int y, T[] values) {
            // Row-major index. Writes run straight through memory, so a values array longer than
            // the remainder of row y continues onto row y + 1 and beyond.
            int index = y * Width + x;
            for (int i = 0, count = values.Length; i < count; i++) Data[index++] = values[i];
        }

        /// <summary>
        /// Retrieves the a column segment of the image. Assumes memory layouts is row major.
        /// </summary>
        /// <param name="x">The x-coordinate of the start of the column to access.</param>
        /// <param name="y">The y-coordinate of the start of the column to access.</param>
        /// <param name="values">The destination buffer that the column will be inserted into. The size of this buffer
        /// is assumed to be the desired height of the segment.</param>
        public void GetColumn (int x, int y, T[] values) {
            // Row-major layout: moving one row down adds Width to the index. For Width 640, x 3
            // and y 2 the start is 1283, then 1923, 2563 and so on.
            int index = y * Width + x;
            int count = values.Length;
            // Only the bottom edge is checked. x and y themselves are not range-checked here, so a
            // bad x shows up as a wrong column or an index error.
            if (y + count > Height) throw new ArgumentOutOfRangeException();
            for (int i = 0; i < count; i++) {
                values[i] = Data[index];
                index += Width;
            }
        }

        /// <summary>
        /// Sets a column segment of the image. Assumes memory layouts is row major.
        /// </summary>
        /// <param name="x">The x-coordinate of the start of the column to modify.</param>
        /// <param name="y">The x-coordinate of the start of the column to modify.</param>
        /// <param name="values">The row values to set the column to.</param>
        public void SetColumn (int x, int y, T[] values) {
            // Same stepping as GetColumn: one element per row, Width apart.
            int index = y * Width + x;
            int count = values.Length;
            if (y + count > Height) throw new ArgumentOutOfRangeException();
            for (int i = 0; i < count; i++) {
                Data[index] = values[i];
                index += Width;
            }
        }

        /// <summary>
        /// Sets a column segment of the image. Assumes memory layouts is row major.
        /// </summary>
        /// <param name="x">The x-coordinate of the start of the column to modify.</param>
        /// <param name="value">The value to write into the column.</param>
        public void SetColumn (int x, T value) {
            // Here x is the flat index of the first element, and the loop fills every Width-th
            // element to the end of Data. That is column x only while x < Width.
            while (x < Data.Length) {
                Data[x] = value;
                x += Width;
            }
        }

        /// <summary>
        /// Sets a row segment of the image.
        /// </summary>
        /// <param name="y">The y-coordinate of the start of the column to modify.</param>
        /// <param name="value">The value to write into the line.</param>
        public void SetLine (int y, T value) {
            // The whole row y is filled. An out-of-range y fails with an index error on the first
            // write.
            int start = y * Width;
            int end = start + Width;
            while (start < end) {
                Data[start++] = value;
            }
        }

        /// <summary>
        /// Sets all values of the image to the specified value. 
        /// </summary>
        /// <param name="value">The value to set pixels to.</param>
        public void SetAllPixels (T value) {
            for (int i = 0; i < Data.Length; i++) {
                Data[i] = value;
            }
        }
        #endregion

        #region Scaling
        /// <summary>
        /// Returns a new image of the same size with every brightness multiplied by scaleFactor and
        /// clamped to 1. The source image is not modified.
        /// </summary>
        public virtual ImagingImage ScaleBrightness (float scaleFactor) {
            GrayscaleImageBase<T> image = (GrayscaleImageBase<T>)CreateFromTemplate(Width, Height);
            #region Configure threads
            // Never more threads than rows, so each partition has at least one row. For a
            // zero-height image this gives 0, and the division below fails.
            int threadCount = Math.Min(Height, DefaultThreadCount);
            // Integer division. With Height 10 and 4 threads, partitions are 2 rows each and the
            // calling thread takes the last 4 rows (6 to 9).
            int partitionHeight = Height / threadCount;     // Calculate how many rows each thread will analyze
            // Counts the pool work items that are still running. The last one to finish signals
            // tdone.
            int done = threadCount - 1;                     // The calling thread processes the last partition itself
            #region Configure event-handles
            ManualResetEvent tdone = null;
            if (threadCount > 1) {
                tdone = new ManualResetEvent(false);
                object syncEvent = new Object();
                for (int i = 0; i < threadCount - 1; i++) {
                    lock (syncEvent) {
                        int yStart = i * partitionHeight;
                        // yStart is declared inside the loop, so each closure captures its own
                        // copy rather than the shared i.
                        ThreadPool.QueueUserWorkItem(state => {
                            ScaleBrightnessCore(image, yStart, partitionHeight, scaleFactor);
                            // Only the pool items decrement, so the event fires when all
                            // threadCount - 1 of them finish. The calling thread's share is
                            // covered by running it inline before the wait.
                            if (Interlocked.Decrement(ref done) == 0) tdone.Set();
                        });

                    }
                }
            }
            #endregion
            // The calling thread takes everything from here to the bottom, which includes the
            // remainder rows left by the integer division.
            int startRow = (threadCount - 1) * partitionHeight;     // In case of row remainder we one of the threads with work it was in charge at, starting in this row.
            ScaleBrightnessCore(image, startRow, Height - startRow, scaleFactor);         // Process the current thread parallel task
            if (tdone != null) {
                // Blocks until every pool partition is written, so the returned image is complete.
                // With a single thread tdone is null and nothing is waited on.
                tdone.WaitOne();
                tdone.Close();
            }
            #endregion

            return image;
        }
        #endregion

        #region CopyFromBitmap
        /// <summary>
        /// Pixels whose ARGB equals transparentColor, alpha included, are skipped and keep their
        /// existing value in this image.
        /// </summary>
        public void CopyFromBitmap (Bitmap bmp, int sourceX, int sourceY, int destinationX, int destinationY, int width, int height, Color transparentColor) {

            ValidateCopyFromBitmapArguments(bmp, sourceX, sourceY, destinationX, destinationY, width, height);
            if (height == 0) return;
            #region Configure threads
            // Partitioning matches ScaleBrightness but works over the copy height, not the image
            // height. A zero-height copy returns above, so there is always at least one thread.
            int threadCount = Math.Min(height, DefaultThreadCount);
            int partitionHeight = height / threadCount;     // Calculate how many rows each thread will analyze
            int done = threadCount - 1;                     // The calling thread processes the last partition itself
            #region Configure event-handles
            ManualResetEvent tdone = null;
            if (threadCount > 1) {
                tdone = new ManualResetEvent(false);
                object syncEvent = new Object();
                for (int i = 0; i < threadCount - 1; i++) {
                    lock (syncEvent) {
                        int yStart = i * partitionHeight;
                        ThreadPool.QueueUserWorkItem(state => {
                            // Each partition offsets both the source and the destination row by
                            // yStart, so the rows stay aligned.
                            CopyFromBitmapCore(bmp, sourceX, sourceY + yStart, width, partitionHeight, destinationX, destinationY + yStart, transparentColor);
                            if (Interlocked.Decrement(ref done) == 0) tdone.Set();
                        });

                    }
                }
            }
            #endregion
            int startRow = (threadCount - 1) * partitionHeight;     // In case of row remainder we one of the threads with work it was in charge at, starting in this row.
            CopyFromBitmapCore(bmp, sourceX, sourceY + startRow, width, height - startRow, destinationX, destinationY + startRow, transparentColor);         // Process the current thread parallel task
            if (tdone != null) {
                tdone.WaitOne();
                tdone.Close();
            }
            #endregion
            // Invalidation runs once, after every partition has been written.
            Invalidate(destinationX, destinationY, width, height);
        }
        public void CopyFromBitmap (Bitmap bmp, int sourceX, int sourceY, int destinationX, int destinationY, int width, int height) {
            ValidateCopyFromBitmapArguments(bmp, sourceX, sourceY, destinationX, destinationY, width, height);
            if (height == 0) return;
            // The elapsed copy time goes to the Trace output before invalidation.
            Stopwatch sw = Stopwatch.StartNew();
            #region Configure threads
            int threadCount = Math.Min (height, DefaultThreadCount);
            int partitionHeight = height / threadCount;     // Calculate how many rows each thread will analyze
            int done = threadCount - 1;                     // The calling thread processes the last partition itself
            #region Configure event-handles
            ManualResetEvent tdone = null;
            if (threadCount > 1) {
                tdone = new ManualResetEvent (false);
                object syncEvent = new Object ();
                for (int i = 0; i < threadCount - 1; i++) {
                    lock (syncEvent) {
                        int yStart = i * partitionHeight;
                        ThreadPool.QueueUserWorkItem (state => {
                            CopyFromBitmapCore (bmp, sourceX, sourceY + yStart, width, partitionHeight, destinationX, destinationY + yStart);
                            if (Interlocked.Decrement (ref done) == 0) tdone.Set ();
                        });

                    }
                }
            }
            #endregion
            int startRow = (threadCount - 1) * partitionHeight;     // In case of row remainder we one of the threads with work it was in charge at, starting in this row.
            CopyFromBitmapCore(bmp, sourceX, sourceY + startRow, width, height - startRow, destinationX, destinationY + startRow);         // Process the current thread parallel task
            if (tdone != null) {
                tdone.WaitOne ();
                tdone.Close ();
            }
            #endregion
            Trace.WriteLine(sw.ElapsedMilliseconds);
            Invalidate(destinationX, destinationY, width, height);
        }
        #endregion
        #region Nonpublic
        /// <summary>
        /// Performs vertical scaling.
        /// </summary>
        /// <param name="image"></param>
        /// <param name="y"></param>
        /// <param name="height"></param>
        /// <param name="scale"></param>
        protected virtual void ScaleBrightnessCore (GrayscaleImageBase<T> image, int y, int height, float scale) {
            // height here is the partition's row count. The parameter hides the image Height.
            int stop = y + height;
            while (y < stop) {
                for (int x = 0; x < Width; x++) {
                    float value = GetBrightness (x, y) * scale;
                    // Only the top of the range is clamped. A negative scale yields values below
                    // 0, which break the [0,1] precondition of SetBrightness.
                    if (value > 1f) value = 1.0f;
                    image.SetBrightness (x, y, value);
                }
                y++;
            }
        }

        protected virtual void ValidateCopyFromBitmapArguments (Bitmap bmp, int sourceX, int sourceY, int destinationX, int destinationY, int width, int height)
        {
            // A null bitmap raises NullReferenceException rather than ArgumentNullException, so
            // callers catching the latter will miss it.
            if (bmp == null)
                throw new NullReferenceException ();
            // Only 32bpp RGB sources are accepted, which matches the format the copy cores lock
            // and read as one int per pixel.
            if (bmp.PixelFormat != PixelFormat.Format32bppRgb)
                throw new NotSupportedException ("PixelFormat not supported");
            if (width < 0 || height < 0)
                throw new ArgumentException ();
            // The source rectangle must lie wholly inside the bitmap, and the destination
            // rectangle below must lie wholly inside the image.
            if (sourceX < 0 || sourceX + width > bmp.Width || sourceY < 0 || sourceY + height > bmp.Height)
                throw new ArgumentException ();
            if (destinationX < 0 || destinationX + width > Width || destinationY < 0 || destinationY + height > Height)
                throw new ArgumentException ();
        }

        /// <summary>
        /// Performs vertical copying
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="bmpX"></param>
        /// <param name="bmpY"></param>
        /// <param name="width"></param>
        /// <param name="height"></param> 
        /// <param name="imgX"></param>
        /// <param name="imgY"></param>
        /// <param name="transparentColor"></param>
        protected virtual unsafe void CopyFromBitmapCore (Bitmap bmp, int bmpX, int bmpY, int width, int height, int imgX, int imgY, Color transparentColor)
        {
            Bitmap clonedBitmap;
            BitmapData bmpData;
            bool lockTaken = false;
            try {
                Monitor.Enter (CloneBitmapLock, ref lockTaken);
                // Each partition clones only its own rows. Clone and LockBits on the shared bitmap
                // are not called at the same time from several threads.
                clonedBitmap = bmp.Clone (new Rectangle (bmpX, bmpY, width, height), PixelFormat.Format32bppRgb);    // Thread safety
                bmpData = clonedBitmap.LockBits (new Rectangle (0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            } finally {
                if (lockTaken) Monitor.Exit (CloneBitmapLock);
            }

            // Rows are read as width consecutive ints, with no stride added. This relies on the
            // 32bpp stride being exactly width * 4 bytes.
            int* ptr = (int*)bmpData.Scan0.ToPointer ();
            int* end = ptr;
            for (int y = 0; y < height; y++) {
                end += width;
                while (ptr < end) {
                    // FromArgb takes the raw int, so the alpha byte is kept and counts in the
                    // transparency comparison below.
                    Color clr = System.Drawing.Color.FromArgb (*ptr++);
                    if (clr.ToArgb () != transparentColor.ToArgb ()) {
                        this.SetBrightness (imgX, imgY, clr.GetBrightness ());
                    }
                    imgX++;
                }
                // Undo the width increments so that the next row starts at the same destination
                // column.
                imgX -= width;
                imgY++;
            }

            lockTaken = false;
            try {
                Monitor.Enter (CloneBitmapLock, ref lockTaken);
                // UnlockBits is taken under the same lock as LockBits, and the clone is disposed
                // afterwards.
                clonedBitmap.UnlockBits (bmpData);
            } finally {
                if (lockTaken) Monitor.Exit (CloneBitmapLock);
            }
            clonedBitmap.Dispose ();
        }

        /// <summary>
        /// Performs vertical copying
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="bmpX"></param>
        /// <param name="bmpY"></param>
        /// <param name="width"></param>
        /// <param name="height"></param> 
        /// <param name="imgX"></param>
        /// <param name="imgY"></param>
        protected virtual unsafe void CopyFromBitmapCore (Bitmap bmp, int bmpX, int bmpY, int width, int height, int imgX, int imgY)
        {
            Bitmap clonedBitmap;
            BitmapData bmpData;
            bool lockTaken = false;
            try {
                Monitor.Enter (CloneBitmapLock, ref lockTaken);
                clonedBitmap = bmp.Clone (new Rectangle (bmpX, bmpY, width, height), PixelFormat.Format32bppRgb);    // Thread safety
                bmpData = clonedBitmap.LockBits (new Rectangle (0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            } finally {
                if (lockTaken) Monitor.Exit (CloneBitmapLock);
            }

            int* ptr = (int*)bmpData.Scan0.ToPointer ();
            int* end = ptr;
            for (int y = 0; y < height; y++) {
                end += width;
                while (ptr < end) this.SetBrightness (imgX++, imgY, System.Drawing.Color.FromArgb (*ptr++).GetBrightness ());
                imgX -= width;
                imgY++;
            }

            lockTaken = false;
            try {
                Monitor.Enter (CloneBitmapLock, ref lockTaken);
                clonedBitmap.UnlockBits (bmpData);
            } finally {
                if (lockTaken) Monitor.Exit (CloneBitmapLock);
            }
            clonedBitmap.Dispose ();
        }
        #endregion

        #region GetPixel

        /// <summary>
        /// Return the value corresponding to the specified pixel.
        /// </summary>
        /// <param name="x:">The x coordinate.</param>
        /// <param name="y:">The y coordinate.</param>
        public T GetPixel (int x, int y) {
            return Data[y * Width + x];
        }

        /// <summary>
        /// Return the value corresponding to the specified pixel.
        /// </summary>
        /// <param name="p:">The p coordinate.</param>
        public T GetPixel (Point p) {
            return Data[p.Y * Width + p.X];
        }
        #endregion

        #region SetPixel / Set

        /// <summary>
        /// Sets the value of the specified pixel.
        /// </summary>
        /// <param name="x:">The x coordinate.</param>
        /// <param name="y:">The y coordinate.</param>
        public void SetPixel (int x, int y, T value) {
            Data[y * Width + x] = value;
        }

        /// <summary>
        /// Sets the value of the specified pixel.
        /// </summary>
        /// <param name="p:">The p coordinate</param>
        public void SetPixel (Point p, T value) {
            Data[p.Y * Width + p.X] = value;
        }
        #endregion

        #region GetPoints / FillPoints

        /// <summary>
        /// Gets the set of points in the image which match the specified value
        /// </summary>
        /// <param name="value">The value to Search for</param>
        /// <returns></returns>
        public IEnumerable<Point> GetPoints (T value) {
            // Searches the whole image through the region overload.
            return GetPoints (value, new RegionOfInterest (0, 0, Width, Height));
        }
        /// <summary>
        /// Gets the set of points in the image which match the specified value
        /// </summary>
        /// <param name="value">The value to Search for</param>
        /// <param name="roi">Specifies the portion of the image to analyze</param>
        /// <returns></returns>
        public IEnumerable<Point> GetPoints (T value, RegionOfInterest roi) {
            // The ROI is not clipped to the image. A region past the edges reads out of range or
            // wraps into the next row.
            if (roi == null) throw new ArgumentNullException ("roi");
            for (int y = roi.Top; y < roi.Bottom; y++) {
                int index = y * Width + roi.Left;
                for (int x = roi.Left; x < roi.Right; x++) {
                    // Matches use CompareTo == 0, so for float data NaN never matches.
                    if (Data[index++].CompareTo(value) == 0)
                        yield return new Point(x, y);
                }
            }
        }

        /// <summary>
        /// Gets the set of points in the image which are in the specified range.
        /// </summary>
        /// <param name="min">The minimum value (inclusive).</param>
        /// <param name="max">The maxmimum value(inclusive)</param>
        /// <returns></returns>
        public IEnumerable<Point> GetPoints (T min, T max) {
            return GetPoints (min, max, new RegionOfInterest (0, 0, Width, Height));
        }
        /// <summary>
        /// Gets the set of points in the image which are in the specified range.
        /// </summary>
        /// <param name="min">The minimum value (inclusive).</param>
        /// <param name="max">The maxmimum value(inclusive)</param>
        /// <param name="roi">Specifies the portion of the image to analyze</param>
        /// <returns></returns>
        public IEnumerable<Point> GetPoints (T min, T max, RegionOfInterest roi) {
            if (roi == null) throw new ArgumentNullException ("roi");
            for (int y = roi.Top; y < roi.Bottom; y++) {
                for (int x = roi.Left; x < roi.Right; x++) {
                    int index = y * Width + x;
                    // Both bounds are inclusive. If min > max, no point is yielded.
                    if (Data[index].CompareTo(min) < 0 || Data[index].CompareTo(max) > 0) continue;
                    yield return new Point(x, y);
                }
            }
        }
        #endregion
    }
}
