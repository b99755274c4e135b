using System;
using System.Threading;
using Obroria.Drawing;

namespace Obroria.Imaging
{
    /// <summary>Represents an imaging image with pixels of a specific type.</summary>
    /// <typeparam name="T">The type of the pixels.</typeparam>
    public abstract class ImagingImage<T> : ImagingImage where T : struct, IComparable, IComparable<T>, IConvertible
    {
        #region Fields
        /// <summary>
        /// The image pixels.
        /// </summary>
        protected T[] Data;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ImagingImage{T}"/> class.
        /// </summary>
        /// <param name="samplesPerPixel">The the number of samples per pixel in the new instance.</param>
        /// <param name="sampleResolution">A value specifying the resolution of the samples in the new instance.</param>
        /// <param name="width">The width in pixels of the new instance.</param>
        /// <param name="height">The height in pixels of the new instance.</param>
        protected ImagingImage(int samplesPerPixel, SampleResolution sampleResolution,
                               int width, int height)
            : base(samplesPerPixel, sampleResolution, width, height)
        {
            Data = this.AllocData(width, height);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Allocates a new pixel array prepared for an image with a specified size.
        /// </summary>
        /// <param name="width">The width in pixels of the image.</param>
        /// <param name="height">The height in pixels of the image.</param>
        /// <returns>The newly created pixel array.</returns>
        protected T[] AllocData(int width, int height)
        {
            // The array holds one element per pixel in row-major order, so a pixel (x, y) lives at
            // y * width + x. A product larger than int.MaxValue overflows before allocation.
            return new T[width * height];
        }

        /// <inheritdoc/>
        public override void Resize(int width, int height)
        {
            // Zero width or height is allowed and leaves an empty pixel array.
            if (width < 0 || height < 0) throw new ArgumentOutOfRangeException();
            // The same size returns early so Data is kept rather than reallocated.
            if (width == Width && height == Height)
                return;

            // allocate new pixel array and copy pixels to it
            var data = AllocData(width, height);
            int copyHeight = Math.Min(height, Height), copyWidth = Math.Min(width, Width);
            // This has to run before Width and Height are reassigned, because CopyDataCore reads
            // the old Width as the source stride. Only the overlapping top-left area is kept, so
            // shrinking 4x3 to 2x5 copies a 2x3 block, and the new rows stay at default(T).
            this.CopyData(0, 0, copyWidth, copyHeight, data, width, 0, 0);

            // assign new values
            this.Data = data;
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// See base's class method documentation.
        /// </summary>
        protected override void CopyToCore(int sourceX, int sourceY, int width, int height,
                                           ImagingImage image, int destX, int destY)
        {
            // The destination must have the same pixel type T, otherwise this cast throws
            // InvalidCastException.
            var img = (ImagingImage<T>) image;
            this.CopyDataCore(this.Data, sourceX, sourceY, width, height, img.Data, img.Width, destX, destY);
        }

        /// <summary>
        /// Copies a specific rectangle of the image's data into a destination array.
        /// </summary>
        /// <param name="sourceX">The left side of the source rectangle from within this image's data.</param>
        /// <param name="sourceY">The top side of the source rectangle from within this image's data.</param>
        /// <param name="width">The width in pixels of the source rectangle.</param>
        /// <param name="height">The height in pixels of the source rectangle.</param>
        /// <param name="destData">The destination array to copy into.</param>
        /// <param name="destLineWidth">The width in pixels of a single scanline of the destination array.</param>
        /// <param name="destX">The left side of the destination rectangle to copy into.</param>
        /// <param name="destY">The top side of the destination rectangle to copy into.</param>
        protected void CopyData(int sourceX, int sourceY, int width, int height, T[] destData,
                                int destLineWidth, int destX, int destY)
        {
            var sourceData = this.Data;
            int parts = 1;
            // Every part but the last gets height / parts rows; the last part gets the remainder,
            // so 10 rows split into 3 parts gives 3, 3 and 4.
            int partitionHeight = height / parts;
            // Counts the parts queued on other threads; the one that brings it to zero signals the
            // event.
            int done = parts - 1;
            ManualResetEvent mre = null;
            var lockObj = new object();

            if (parts > 1)
            {
                mre = new ManualResetEvent(false);
                for (int p = 0; p < parts - 1; p++) // calc parts - 1 on other threads and remaining on main thread
                {
                    lock (lockObj)
                    {
                        // The offset is captured per iteration so each queued item copies its own
                        // band of rows.
                        int offset = p * partitionHeight;
                        ThreadPool.QueueUserWorkItem(stateParam =>
                                                         {
                                                             this.CopyDataCore(sourceData, sourceX, sourceY + offset, width, partitionHeight, destData, destLineWidth, destX, destY + offset);
                                                             if (Interlocked.Decrement(ref done) == 0)
                                                                 mre.Set();
                                                         });
                    }
                }
            }
            // The final band is copied on the calling thread while any queued bands run.
            int lastOffset = (parts - 1) * partitionHeight;
            this.CopyDataCore(sourceData, sourceX, sourceY + lastOffset, width, height - lastOffset, destData, destLineWidth, destX, destY + lastOffset);
            if (mre != null)
            {
                // Waiting before Close keeps the event alive until every queued band has set it.
                mre.WaitOne();
                mre.Close();
            }
        }

        /// <summary>
        /// Copies a specific rectangle of a source data array into a destination data array.
        /// </summary>
        /// <param name="sourceData">The source array to copy from.</param>
        /// <param name="sourceX">The left side of the source rectangle from within the source data array.</param>
        /// <param name="sourceY">The top side of the source rectangle from within the source data array.</param>
        /// <param name="width">The width in pixels of the source rectangle.</param>
        /// <param name="height">The height in pixels of the source rectangle.</param>
        /// <param name="destData">The destination array to copy into.</param>
        /// <param name="destLineWidth">The width in pixels of a single scanline of the destination array.</param>
        /// <param name="destX">The left side of the destination rectangle from within the destination data array.</param>
        /// <param name="destY">The top side of the destination rectangle from within the destination data array.</param>
        protected virtual void CopyDataCore(T[] sourceData, int sourceX, int sourceY, int width, int height,
                                            T[] destData, int destLineWidth, int destX, int destY)
        {
            // The source stride is always this image's current Width, so sourceData must be laid
            // out with that row length. Resize relies on this by copying before Width changes.
            int srcLineWidth = Width;
            int xn = sourceX + width, yn = sourceY + height;
            for (int y = sourceY; y < yn; y++)
            {
                int si = y * srcLineWidth + sourceX;
                // destY is advanced once per source row, so destination rows stay aligned with
                // source rows even when the two line widths differ.
                int di = destY++ * destLineWidth + destX;
                for (int x = sourceX; x < xn; x++)
                    destData[di++] = sourceData[si++];
            }
        }

        /// <summary>
        /// See base's class method documentation.
        /// </summary>
        protected override void RotateFlipCore(int destX, int destY, ImagingImage destImage, int originX, int originY,
                                               int sourceY, int height,
                                               int dxSourceXStep, int dySourceXStep, int dxSourceYStep, int dySourceYStep)
        {
            // cache some fields for faster local variables access
            var width = this.Width;

            // get pixels of the target using the fastest way possible
            var img = (ImagingImage<T>) destImage;
            int destWidth = img.Width;
            var destData = img.Data;

            // offset pixel indices according to source-y
            if (sourceY > 0)
            {
                // Each source row moves the destination position by width steps of the x-direction
                // plus one row step, so skipping sourceY rows adds that sum sourceY times. With
                // width 4, dxSourceXStep 0 and dxSourceYStep -1, starting at source row 2 moves
                // destX by 2 * (0 - 1) = -2.
                destX += sourceY * (width * dxSourceXStep + dxSourceYStep);
                destY += sourceY * (width * dySourceXStep + dySourceYStep);
            }

            // actually copy pixels
            for (int y = 0; y < height; y++, sourceY++)
            {
                // Source rows are read contiguously from this image's own Data, so only whole rows
                // from sourceY to sourceY + height are processed.
                int si = sourceY * width;
                for (int x = 0; x < width; x++)
                {
                    // destX and destY are walked together, so one pixel write per source pixel;
                    // the steps must keep every position inside the destination bounds.
                    destData[destY*destWidth + destX] = this.Data[si++];
                    destX += dxSourceXStep;
                    destY += dySourceXStep;
                }

                // The row step is applied after the x-steps of a full row have accumulated, so it
                // has to undo or complement width x-steps to reach the start of the next
                // destination line.
                destX += dxSourceYStep;
                destY += dySourceYStep;
            }
        }

        /// <summary>
        /// Do not use. Throws <see cref="NotSupportedException"/>.
        /// </summary>
        protected override void ToDibSectionCore(int imgX, int imgY, int width, int height,
                                                 DibSection bmp, int bmpX, int bmpY, MergeOperation op)
        {
            // Rendering to a device bitmap is not supported for this image type.
            throw new NotSupportedException();
        }
        #endregion
    }
}
