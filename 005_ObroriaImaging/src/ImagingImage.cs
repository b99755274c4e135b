using System;
using System.Collections.Generic;
using Obroria.Drawing;
using Obroria.Imaging.Operators;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;

namespace Obroria.Imaging
{
    /// <summary>
    /// Represents a base class for Obroria.Imaging unmanaged images.
    /// </summary>
    /// 
    public abstract class ImagingImage : IImagingImage
    {
        private int _samplesPerPixel;
        private SampleResolution _sampleResolution;
        private float _horizontalResolution;
        private float _verticalResolution;

        // changed coordinates
        private int _changedMinX;
        private int _changedMinY;
        private int _changedMaxX;
        private int _changedMaxY;
        
        /// <summary>
        /// Subclasses compute statistics for the region, with the bounds already decided by the
        /// caller.
        /// </summary>
        public abstract ImagingImageStatistics GetStatistics(RegionOfInterest roi);
        /// <summary>
        /// FillBins counts the given rows of the region into bins. It is called concurrently on
        /// different row ranges, each with its own array, so it must not write shared state.
        /// </summary>
        protected abstract void FillBins(int[] bins, int yStart, int height, RegionOfInterest roi);
        
        public abstract void Resize(int width, int height);

        /// <summary>
        /// This receives ranges already checked by CopyTo and a destination of the same runtime
        /// type. It may be called concurrently for disjoint row ranges.
        /// </summary>
        protected abstract void CopyToCore(int sourceX, int sourceY, int width, int height, ImagingImage image, int destX, int destY);
        /// <summary>
        /// sourceY and height select the band of source rows. destX and destY already include the
        /// origin offset, and the four step values describe how the destination position moves.
        /// </summary>
        protected abstract void RotateFlipCore(int destX, int destY, ImagingImage image, int originX, int originY, int sourceY, int height, int dxSourceXStep, int dySourceXStep, int dxSourceYStep, int dySourceYStep);

        /// <summary>
        /// This is called only after ValidateToDibSectionArguments has passed.
        /// </summary>
        protected abstract void ToDibSectionCore(int imgX, int imgY, int width, int height, DibSection bmp, int bmpX, int bmpY, MergeOperation op);
        
        /// <summary>
        /// Resolution fields stay 0 and MinValue and MaxValue stay 0 until set. Width and Height
        /// are stored as given, without checks.
        /// </summary>
        protected ImagingImage(int samplesPerPixel, SampleResolution sampleResolution, int width, int height)
        {
            _samplesPerPixel = samplesPerPixel;
            _sampleResolution = sampleResolution;
            Width = width;
            Height = height;
        }

        public static ImagingImage CreateImage(int samplesPerPixel, SampleResolution sampleResolution, Size size)
        {
            return CreateImage(samplesPerPixel, sampleResolution, size.Width, size.Height);
        }

        public static ImagingImage CreateImage(int samplesPerPixel, SampleResolution sampleResolution, int width, int height)
        {
            // sampleResolution is compared to 0 as its enum value. Width and height are passed
            // through unchecked.
            if ((samplesPerPixel <= 0) || (sampleResolution <= 0))
                throw new ArgumentException();

            // Only single-sample (grayscale) images can be created. Any other positive sample
            // count throws.
            if (samplesPerPixel != 1)
                throw new NotImplementedException();

            ImagingImage image;

            // Each resolution maps to one concrete grayscale class. CopyTo relies on this, because
            // it requires matching runtime types.
            switch (sampleResolution)
            {
                case SampleResolution.Byte:
                    image = new GrayscaleImage8Bps(width, height);
                    break;

                case SampleResolution.Word:
                    image = new GrayscaleImage16Bps(width, height);
                    break;

                case SampleResolution.ThirtyOne:
                    image = new GrayscaleImage31Bps(width, height);
                    break;

                case SampleResolution.Float:
                    image = new GrayscaleImageFloat(width, height);
                    break;

                default:
                    throw new NotSupportedException();
            }

            return image;
        }

        ///<summary>
        /// Image width in pixels.
        /// </summary>
        /// 
        /// <remarks><para>The property specifies the image's width in pixels.</para></remarks>
        /// 
        public int Width { get; protected internal set; }

        ///<summary>
        /// Image height in pixels.
        /// </summary>
        /// 
        /// <remarks><para>The property specifies the image's height in pixels.</para></remarks>
        /// 
        public int Height { get; protected internal set; }

        /// <summary>
        /// Image size in pixels.
        /// </summary>
        /// 
        /// <remarks><para>The property specifies the image size in pixels.</para></remarks>
        /// 
        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        /// <summary>
        /// Image bounds.
        /// </summary>
        /// 
        /// <remarks><para>The property represents the image boundaries, which consists of
        /// pair (0, 0) and (<see cref="Width"/>, <see cref="Height"/>).
        /// </para></remarks>
        /// 
        public Rectangle Bounds
        {
            get { return new Rectangle(0, 0, Width, Height); }
        }

        ///<summary>
        /// Number of samples in a pixel.
        /// </summary>
        /// 
        /// <remarks><para>The property specifies the number of samples in a pixel.
        /// It can be one of the following possible values:</para>
        /// <code>
        /// 1 - grayscale, mono, indexed
        /// 3 - RGB
        /// 4 - CMYK, RGBA, RGBS
        /// </code></remarks>
        /// 
        public int SamplesPerPixel
        {
            get { return _samplesPerPixel; }
        }

        ///<summary>
        /// Format of a sample (sample bit depth).
        /// </summary>
        /// 
        /// <remarks><para>The property specifies the depth of a sample, which is the number of bits
        /// used for a sample.</para></remarks>
        /// 
        public SampleResolution SampleResolution
        {
            get { return _sampleResolution; }
        }

        public float HorizontalResolution
        {
            get { return _horizontalResolution; }
        }

        public float VerticalResolution
        {
            get { return _verticalResolution; }
        }

        public float MinValue { set; get; }

        /// <summary>
        /// The max value of the image pixels.
        /// </summary>
        public float MaxValue { set; get; }

        #region Image processing

        ///<summary>
        /// Creates <see cref='Imaging.ImagingImage'/> image using another image as template.
        /// </summary>
        /// 
        /// <param name='template'><see cref='Imaging.ImagingImage'/> image which should be used as template for creating a new image.</param>
        /// 
        /// <returns>Returns new image.</returns>
        /// 
        /// <remarks><para>The method creates a new <see cref='Imaging.ImagingImage'/> image using
        /// specified image as a template source - uses all specified details for a new image (except image content,
        /// of course), like image size, resolution, image format, etc.
        /// </para></remarks>
        /// 
        public static ImagingImage CreateFromTemplate(ImagingImage template)
        {
            // The new image gets the template's format, size and resolution, but it is freshly
            // allocated, so no pixel data is copied. MinValue and MaxValue are not copied either.
            ImagingImage newImage = CreateImage(template.SamplesPerPixel, template.SampleResolution, template.Size);
            newImage.SetResolution(template.HorizontalResolution, template.VerticalResolution);

            return newImage;
        }

        /// <summary>
        /// Creates <see cref='Imaging.ImagingImage'/> image using another image as template.
        /// </summary>
        /// 
        /// <param name='template'><see cref='Imaging.ImagingImage'/> image which should be used
        /// as template for creating a new image.</param>
        /// <param name='size'>Size of the new image.</param>
        /// 
        /// <returns>Returns new image.</returns>
        /// 
        /// <remarks><para>The method creates a new <see cref='Imaging.ImagingImage'/> image using
        /// specified image as a template source - uses all specified details for a new image (except image content and 
        /// image size, of course), like image size (see <paramref name="size"/> parameter), 
        /// image resolution, image format, etc.
        /// </para></remarks>
        /// 
        public static ImagingImage CreateFromTemplate(ImagingImage template, Size size)
        {
            // A zero width or height is allowed. Only negative sizes are rejected.
            if ((size.Width < 0) || (size.Height < 0))
                throw new ArgumentOutOfRangeException("size");

            ImagingImage newImage = CreateImage(template.SamplesPerPixel, template.SampleResolution, size);
            newImage.SetResolution(template.HorizontalResolution, template.VerticalResolution);

            return newImage;
        }

        /// <summary>
        /// Creates <see cref='Imaging.ImagingImage'/> image using another image as template.
        /// </summary>
        /// 
        /// <returns>Returns new image.</returns>
        /// 
        /// <remarks><para>The method creates a new <see cref='Imaging.ImagingImage'/> image using
        /// this image as a template source - uses all this image's details for a new image (except image content,
        /// of course), like image size, resolution, image format, etc.
        /// </para></remarks>
        /// 
        public IImagingImage CreateFromTemplate()
        {
            // This goes through the virtual CreateFromTemplate(Size), so an override there also
            // changes what Copy() allocates.
            return CreateFromTemplate(Size);
        }

        /// <summary>
        /// Creates <see cref='Imaging.ImagingImage'/> image using another image as template.
        /// </summary>
        /// 
        /// <param name='width'>The new image's width in pixels (see <see cref="Width"/> property).</param>
        /// <param name='height'>The new image's height in pixels (see <see cref="Height"/> property).</param>
        /// 
        /// <returns>Returns new image.</returns>
        /// 
        /// <remarks><para>The method creates a new <see cref='Imaging.ImagingImage'/> image using
        /// this image as a template source - uses all without image size this image's details for a new image (except image content,
        /// of course), like image resolution, image format, etc. New image size is specified by
        /// <paramref name="width"/> and <paramref name="height"/> parameters.
        /// </para></remarks>
        /// 
        public IImagingImage CreateFromTemplate(int width, int height)
        {
            return CreateFromTemplate(new Size(width, height));
        }

        /// <summary>
        /// Creates <see cref='Imaging.ImagingImage'/> image using another image as template.
        /// </summary>
        /// 
        /// <param name='size'>Size of the new image.</param>
        /// 
        /// <returns>Returns new image.</returns>
        /// 
        /// <remarks><para>The method creates a new <see cref='Imaging.ImagingImage'/> image using
        /// this image as a template source - uses all without image size this image's details for a new image (except image content and 
        /// image size, of course), like image resolution, image format, etc. New image size is specified by
        /// <paramref name="size"/> parameter.
        /// </para></remarks>
        /// 
        public virtual IImagingImage CreateFromTemplate(Size size)
        {
            return CreateFromTemplate(this, size);
        }

        #endregion

        #region Gets Histogram

        ///<summary>
        /// Gets histogram for the whole image.
        /// </summary>
        /// 
        /// <returns>Returns image's histogram.</returns>
        /// 
        /// <remarks><para>Produces equal histograms as <see cref="GetHistogram(int, RegionOfInterest)"/>
        /// when its parameter, <paramref name="binCount"/>, is set to 
        /// 1 &lt;&lt; <see cref="SampleResolution"/> if <see cref="SampleResolution"/> is &lt;= 16
        /// or to 65536 if <see cref="SampleResolution"/> is &gt; 16.
        /// </para></remarks>
        /// 
        public Histogram GetHistogram()
        {
            // This is the default bin count. A resolution of 8 gives 1 << 8 = 256 bins, and any
            // resolution above 16 is capped at 65536 bins. The cast treats the enum value as a bit
            // count.
            int binCount = ((int)SampleResolution <= 16) ? 1 << (int)SampleResolution : 65536;
            Debug.Assert(binCount <= 65536);
            return GetHistogram(binCount, new RegionOfInterest(Bounds));
        }

        ///<summary>
        /// Gets histogram for the whole image.
        /// </summary>
        /// 
        /// <param name='binCount'>The bin count of the resulting histogram.</param>
        /// 
        /// <returns>Returns image's histogram for the whole image.</returns>
        /// 
        /// <remarks><para>Produces equal histograms as <see cref="GetHistogram(int, RegionOfInterest)"/>.
        /// </para></remarks>
        /// 
        public Histogram GetHistogram(int binCount)
        {
            return GetHistogram(binCount, new RegionOfInterest(Bounds));
        }

        ///<summary>
        /// Gets histogram for a specified region of the image.
        /// </summary>
        /// 
        /// <param name='roi'>The area of the image from where to get the histogram.</param>
        /// 
        /// <returns>Returns image's histogram for the specified image's region.</returns>
        /// 
        /// <remarks><para>Produces equal histograms as <see cref="GetHistogram(int, RegionOfInterest)"/>
        /// when its parameter, <paramref name="binCount"/>, is set to 
        /// 1 &lt;&lt; <see cref="SampleResolution"/> if <see cref="SampleResolution"/> is &lt;= 16
        /// or to 65536 if <see cref="SampleResolution"/> is &gt; 16.
        /// </para></remarks>
        /// 
        public virtual Histogram GetHistogram(RegionOfInterest roi)
        {
            // This uses the same default bin-count rule as GetHistogram(), applied to the given
            // region.
            int binCount = ((int)SampleResolution <= 16) ? 1 << (int)SampleResolution : 65536;
            return GetHistogram(binCount, roi);
        }

        ///<summary>
        /// Gets histogram for a specified region of the image.
        /// </summary>
        /// 
        /// <param name='binCount'>The bin count of the resulting histogram.</param>
        /// <param name='roi'>The area of the image from where to get the histogram.</param>
        /// 
        /// <returns>Returns image's histogram for the specified image's region.</returns>
        /// 
        public virtual Histogram GetHistogram(int binCount, RegionOfInterest roi)
        {
            // Bin width spans MinValue to MaxValue so that the first and last bins sit on those
            // two values. For example, MinValue 0, MaxValue 255 and 256 bins give a width of 1.
            // MinValue and MaxValue are plain settable properties, so the caller must set them
            // before asking for a histogram.
            Histogram hist = new Histogram(binCount, (MaxValue - MinValue) / (binCount - 1));

            // A null region means the whole image here, whereas ApplyFilter and ApplyOperator
            // reject a null region.
            if (roi == null)
                roi = new RegionOfInterest(0, 0, Width, Height);

            // An empty region returns a histogram with all bins at zero, and no work is queued.
            if (roi.Width == 0 || roi.Height == 0)
                return hist;

            // The work is split into at most one partition per ROI row, so each partition has at
            // least one row. The check above guarantees roi.Height is positive here, so numThreads
            // is never zero.
            int numThreads = Math.Min(roi.Height, DefaultThreadCount);
            // Integer division leaves a remainder, and the last partition takes it. For example,
            // roi.Height 10 with 8 threads gives partitionHeight 1: seven queued partitions of one
            // row each, and the caller's partition of 10 - 7 = 3 rows.
            int partitionHeight = roi.Height / numThreads;

            // Only the numThreads - 1 queued items count down. The calling thread fills the last
            // partition itself, so the last queued item to finish is the one that sets the event.
            int done = numThreads - 1;
            System.Threading.ManualResetEvent mre = null;
            // An exception of a queued partition, thrown to the caller after the wait.
            Exception error = null;

            // intermediate histograms
            int[][] intHists = new int[numThreads][];
            for (int i = 0; i < numThreads; i++)
                intHists[i] = new int[binCount];

            object locker = new object();

            if (numThreads > 1)
            {
                mre = new ManualResetEvent(false);

                for (int i = 0; i < numThreads - 1; i++)
                {
                    lock (locker)
                    {
                        // localY and localBins are declared inside the loop body so that each
                        // delegate captures its own copy. Capturing the loop variable i would let
                        // queued items see a later value of i.
                        int localY = roi.Top + i * partitionHeight;
                        int[] localBins = intHists[i];

                        ThreadPool.QueueUserWorkItem(delegate
                                                         {
                                                             try { FillBins(localBins, localY, partitionHeight, roi); }
                                                             catch (Exception e) { error = e; }
                                                             if (Interlocked.Decrement(ref done) == 0)
                                                                 mre.Set();
                                                         }
                            );
                    }
                }
            }

            lock (locker)
            {
                int localY = roi.Top + (numThreads - 1) * partitionHeight;
                FillBins(intHists[numThreads - 1], localY, roi.Height - (numThreads - 1) * partitionHeight, roi);
            }

            // mre is null when only one partition exists. In that case all the work has already
            // run on this thread.
            if (mre != null)
            {
                mre.WaitOne();
                mre.Close();
                if (error != null)
                    throw error;
            }

            // combine all together
            int[] bins = hist.Bins;
            // Merging happens after WaitOne, so every intermediate array is complete before it is
            // read.
            for (int i = 0; i < numThreads; i++)
            {
                for (int j = 0; j < binCount; j++)
                    bins[j] += intHists[i][j];
            }
            return hist;
        }

        #endregion

        #region Gets Statistics

        ///<summary>
        /// Gets statistics for the whole image.
        /// </summary>
        /// 
        /// <returns>Returns image's statistics.</returns>
        /// 
        /// <remarks>Equals to <see cref="GetStatistics(RegionOfInterest)"/>.</remarks>
        /// 
        public ImagingImageStatistics GetStatistics()
        {
            // The whole-image statistics use a region equal to Bounds, and each subclass computes
            // them.
            return GetStatistics(new RegionOfInterest(Bounds));
        }

        #endregion

        #region Invalidate range
        ///<summary>
        /// Adds a rectangle to the range of <see cref='Imaging.ImagingImage'/> image which
        /// should be updated during the next update operation.
        /// </summary>
        /// 
        /// <param name='x'>X coordinate of the top-left corner of new range to be updated </param>
        /// <param name='y'>Y coordinate of the top-left corner of new range to be updated </param>
        /// <param name='width'>Width of new range to be updated </param>
        /// <param name='height'>Height of new range to be updated </param>
        /// 
        /// <remarks><para>The method extends image's range, which should be updated during the next update
        /// operation, by specified rectangle.
        /// </para></remarks>
        /// 
        public void Invalidate(int x, int y, int width, int height)
        {
            // Negative coordinates and sizes are rejected before the range is touched, so a failed
            // call leaves the range unchanged.
            if (x < 0) throw new ArgumentOutOfRangeException("x");
            if (y < 0) throw new ArgumentOutOfRangeException("y");
            if (width < 0) throw new ArgumentOutOfRangeException("width");
            if (height < 0) throw new ArgumentOutOfRangeException("height");

            // The changed range is kept as a min corner plus an exclusive max corner. For example,
            // x 10 with width 5 extends _changedMaxX to 15.
            if (x < _changedMinX) _changedMinX = x;
            if (y < _changedMinY) _changedMinY = y;

            if (x + width > _changedMaxX) _changedMaxX = x + width;
            if (y + height > _changedMaxY) _changedMaxY = y + height;
        }

        #endregion

        #region Processing functions

        ///<summary>
        /// Applies the specified filter to the image.
        /// </summary>
        /// 
        /// <param name='filter'><see cref="IImagingImageFilter"/> filter to be applied 
        /// to the image.</param>
        /// 
        /// <remarks>Applies the specified image processing filter to the image - filter is applied
        /// to the whole image, which is also updated.</remarks>
        /// 
        public void ApplyFilter(IImagingImageFilter filter)
        {
            ApplyFilter(filter, new RegionOfInterest(Bounds));
        }

        ///<summary>
        /// Applies the specified filter to the specified part of the image only.
        /// </summary>
        /// 
        /// <param name='filter'><see cref="IImagingImageFilter"/> filter to be applied 
        /// to the image.</param>
        /// <param name='roi'>The rectangle on the image to apply the filter to.</param>
        /// 
        /// <remarks>Applies the specified image processing filter to the specified part of the 
        /// image only. The image part, which is specified by the <paramref name="roi"/> parameter,
        /// is updated.</remarks>
        /// 
        public void ApplyFilter(IImagingImageFilter filter, RegionOfInterest roi)
        {
            if (filter == null) throw new ArgumentNullException("filter");
            if (roi == null) throw new ArgumentNullException("roi");

            // filter the image
            IImagingImage filteredImage = filter.Apply(this, roi);

            // copy the filtered part back to the original image; the Rank/2 wide image border,
            // which the filter leaves unfiltered, keeps its pixels
            Rectangle area = Rectangle.Intersect(new Rectangle(roi.X, roi.Y, roi.Width, roi.Height), Rectangle.Inflate(Bounds, -filter.Rank / 2, -filter.Rank / 2));
            filteredImage.CopyTo(area.X - roi.X, area.Y - roi.Y, area.Width, area.Height, this, area.X, area.Y);
        }


        /// <summary>
        /// Apply the specified element operator to the image.
        /// </summary>
        /// 
        /// <param name="op">The specified <see cref="SimpleOperator"/> to be applied.</param>
        /// 
        /// <remarks>Equal to <see cref="ApplyOperator(Obroria.Imaging.Operators.SimpleOperator, RegionOfInterest)"/>.
        /// </remarks>
        /// 
        public void ApplyOperator(SimpleOperator op)
        {
            ApplyOperator(op, new RegionOfInterest(Bounds));
        }

        /// <summary>
        /// Apply the specified element operator to the specified part of the image only.
        /// </summary>
        /// 
        /// <param name="op">The specified <see cref="SimpleOperator"/> to be applied.</param>
        /// <param name="roi">The rectangle on the image to apply the operator to.</param>
        /// 
        /// <remarks>Apply the specified element operator to the specified rectangle of the image - the image
        /// will be updated using the <see cref="SimpleOperator"/>. Its <see cref="SimpleOperator.OverrideImage"/> property
        /// is set to <see langword="true"/>, so the element operator overrides image's pixels with calculated value.
        /// </remarks>
        /// 
        public void ApplyOperator(SimpleOperator op, RegionOfInterest roi)
        {
            if (op == null) throw new ArgumentNullException("op");
            if (roi == null) throw new ArgumentNullException("roi");

            // This sets the flag on the caller's operator object, and it stays set after the call
            // returns.
            op.OverrideImage = true;
            op.Apply(this, roi);
        }

        #endregion



        /// <summary>
        /// Sets image resolution.
        /// </summary>
        /// 
        /// <param name="horizontal">Horizontal resolution.</param>
        /// <param name="vertical">Vertical resolution.</param>
        /// 
        /// <remarks>Sets <see cref="HorizontalResolution"/> and <see cref="VerticalResolution"/>
        /// properties by values supplied by arguments.</remarks>
        /// 
        public void SetResolution(float horizontal, float vertical)
        {
            // Zero is accepted and is also the value an image has until this is called. Only
            // negative values throw.
            if (horizontal < 0) throw new ArgumentOutOfRangeException("horizontal");
            if (vertical < 0) throw new ArgumentOutOfRangeException("vertical");

            _horizontalResolution = horizontal;
            _verticalResolution = vertical;
        }

        /// <summary>
        /// Gets the number of threads that will be created by multithreaded Imaging operations. 
        /// </summary>
        protected virtual int DefaultThreadCount
        {
            // This gives four partitions per processor, so 4 cores yield 16 work items.
            // GetHistogram and RotateFlip cap it further at the number of rows, and subclasses may
            // override it.
            get { return Environment.ProcessorCount * 4; }
        }

        /// <summary>
        /// Converts the image to the format of the destination image.
        /// </summary>
        /// 
        /// <param name="destination">Destination image.</param>
        /// 
        /// <returns>Returns converted <see cref="ImagingImage"/> image.</returns>
        /// 
        public virtual ImagingImage ConvertFormat(ImagingImage destination)
        {
            // The base class converts no formats, and subclasses that support conversion override
            // this method.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Creates a copy of a <see cref="ImagingImage"/>. 
        /// </summary>
        /// 
        /// <returns>Returns copy of the image.</returns>
        /// 
        /// <remarks><para>The method is equal to <see cref="Copy(int, int, int, int)"/>.</para></remarks>
        /// 
        public IImagingImage Copy()
        {
            // This allocates a same-size image of the same class and then copies every row into
            // it.
            ImagingImage copy = (ImagingImage)CreateFromTemplate();
            CopyTo(copy);
            return copy;
        }

        /// <summary>
        /// Creates a copy of a selected portion of a <see cref="ImagingImage"/>. 
        /// </summary>
        /// 
        /// <param name="sourceX">X coordinate of the top-left corner of image part to copy.</param>
        /// <param name="sourceY">Y coordinate of the top-left corner of image part to copy.</param>
        /// <param name="width">Width of the image part to copy.</param>
        /// <param name="height">Height of the image part to copy.</param>
        /// 
        /// <returns>Returns copy of specified part of the image.</returns>
        /// 
        /// <remarks><para>The method makes an exact copy of the underlying unmanaged image at a moment when the call is made.
        /// The image part, which is specified by the <paramref name="sourceX"/>, <paramref name="sourceY"/>, 
        /// <paramref name="width"/> and <paramref name="height"/> parameters, is copied to the new image.</para>
        /// </remarks>
        /// 
        public IImagingImage Copy(int sourceX, int sourceY, int width, int height)
        {
            // The new image is exactly the requested size, so the copy lands at (0, 0).
            // Out-of-range source coordinates are reported by CopyTo.
            ImagingImage copy = (ImagingImage)CreateFromTemplate(new Size(width, height));
            CopyTo(sourceX, sourceY, width, height, copy, 0, 0);
            return copy;
        }

        /// <summary>
        /// Copies unmanaged image's content to the destination image - does full <see cref="ImagingImage"/> copy.
        /// </summary>
        /// 
        /// <param name="image">Destination image to copy to.</param>
        /// 
        /// <remarks><para><note>Destination image must have the same size and image format as the source image, 
        /// otherwise the method fails.</note></para>
        /// 
        /// <para>See <see cref="CopyTo(ImagingImage, int, int)"/> for more details.</para>
        /// </remarks>

        public void CopyTo(ImagingImage image)
        {
            CopyTo(0, 0, Width, Height, image, 0, 0);
        }

        /// <summary>
        /// Copies unmanaged image's content to the destination image - does <see cref="ImagingImage"/> copy of the
        ///  part which fits to the destination image area.
        /// </summary>
        /// 
        /// <param name="image">Destination image to copy to.</param>
        /// <param name="destX">X coordinate of the top-left corner of the image part which should receive the source image.</param>
        /// <param name="destY">Y coordinate of the top-left corner of the image part which should receive the source image.</param>
        /// 
        /// <remarks><para>The method copies the whole unmanaged image into the destination image
        /// at the specified destination coordinates. The destination image must be of the same type
        /// and large enough to receive the whole image, otherwise the method fails.
        /// </para></remarks>
        /// 
        public void CopyTo(ImagingImage image, int destX, int destY)
        {
            CopyTo(0, 0, Width, Height, image, destX, destY);
        }

        /// <summary>
        /// Copies a portion of the unmanaged image to the destination image - does <see cref="ImagingImage"/> copy.
        /// </summary>
        /// 
        /// <param name="sourceX">X coordinate of the top-left corner of image part to copy.</param>
        /// <param name="sourceY">Y coordinate of the top-left corner of image part to copy.</param>
        /// <param name="width">Width of the image part to copy.</param>
        /// <param name="height">Height of the image part to copy.</param>
        /// <param name="image">Destination image to copy to.</param>
        /// <param name="destX">X coordinate of the top-left corner of the image part which should receive the source image.</param>
        /// <param name="destY">Y coordinate of the top-left corner of the image part which should receive the source image.</param>
        /// 
        /// <remarks><para><note>Destination image must have the same image format as the source image
        /// and be large enough, otherwise the method fails.</note></para>
        /// 
        /// <para>See <see cref="CopyTo(ImagingImage, int, int)"/> for more details.</para>
        /// </remarks>
        /// 
        public void CopyTo(int sourceX, int sourceY, int width, int height, ImagingImage image, int destX, int destY)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            // Source and destination must be the same concrete class, not merely the same sample
            // format, so CopyToCore can assume one pixel layout.
            if (GetType() != image.GetType())
                throw new ArgumentException();

            // check source rectangle
            if ((sourceX < 0) || (sourceX >= Width))
                throw new ArgumentOutOfRangeException("sourceX");
            if ((sourceY < 0) || (sourceY >= Height))
                throw new ArgumentOutOfRangeException("sourceY");
            if (destX < 0)
                throw new ArgumentOutOfRangeException("destX");
            if (destY < 0)
                throw new ArgumentOutOfRangeException("destY");
            // The width and height checks bound both the source and the destination rectangles, so
            // CopyToCore never runs past either buffer.
            if ((width < 0) || (sourceX + width > Width) || (destX + width > image.Width))
                throw new ArgumentOutOfRangeException("width");
            if ((height < 0) || (sourceY + height > Height) || (destY + height > image.Height))
                throw new ArgumentOutOfRangeException("height");

            // get number of threads and split interval for every thread
            int numThreads = 1;
            // With numThreads fixed at 1, currentDY below is 0 and the final call copies all
            // height rows on the calling thread.
            int partitionHeight = height / numThreads;

            int done = numThreads - 1;
            System.Threading.ManualResetEvent mre = null;
            object locker = new object();

            if (numThreads > 1)
            {
                mre = new ManualResetEvent(false);

                for (int i = 0; i < numThreads - 1; i++)
                {
                    lock (locker)
                    {
                        int dY = i * partitionHeight;
                        ThreadPool.QueueUserWorkItem(delegate
                                                         {
                                                             CopyToCore(sourceX, sourceY + dY, width, partitionHeight,
                                                                        image, destX, destY + dY);
                                                             if (Interlocked.Decrement(ref done) == 0)
                                                                 mre.Set();
                                                         }
                            );
                    }
                }
            }

            int currentDY = (numThreads - 1) * partitionHeight;
            CopyToCore(sourceX, sourceY + currentDY, width, height - currentDY, image, destX, destY + currentDY);

            if (mre != null)
            {
                mre.WaitOne();
                mre.Close();
            }
        }

        /// <summary>
        /// Creates a <see cref="ImagingImage"/> copy of the <see cref="ImagingImage"/> with rotation and/or 
        /// flip type applied.
        /// </summary>
        /// 
        /// <param name="rotateFlipType">A <see cref="System.Drawing.RotateFlipType"/> member specifying the type of 
        /// rotation and flip.</param>
        /// 
        /// <returns><see cref="ImagingImage"/> that is the resulting image.</returns>
        /// 
        /// <remarks><para>The source image is left unchanged; a new, separate <see cref="ImagingImage"/> is returned.</para>
        /// </remarks>
        /// 
        public ImagingImage RotateFlip(RotateFlipType rotateFlipType)
        {
            int newWidth, newHeight;

            // Only these six rotate/flip types are handled, and every other RotateFlipType throws.
            // Rotations by 90 and 270 swap the destination's width and height.
            switch (rotateFlipType)
            {
                case RotateFlipType.RotateNoneFlipNone:
                case RotateFlipType.Rotate180FlipNone:
                case RotateFlipType.RotateNoneFlipX:
                case RotateFlipType.Rotate180FlipX:
                    newWidth = Width;
                    newHeight = Height;
                    break;
                case RotateFlipType.Rotate90FlipNone:
                case RotateFlipType.Rotate270FlipNone:
                    newWidth = Height;
                    newHeight = Width;
                    break;
                default:
                    throw new NotSupportedException("RotateFlipType not supported");
            }

            var destinationImage = CreateImage(SamplesPerPixel, SampleResolution, newWidth, newHeight);
            // The resolution is copied directly into the new image's fields. MinValue and MaxValue
            // are not carried over to the rotated image.
            destinationImage._horizontalResolution = _horizontalResolution;
            destinationImage._verticalResolution = _verticalResolution;

            RotateFlip(destinationImage, rotateFlipType);

            return destinationImage;
        }

        /// <summary>
        /// Creates a mirror image or rotates the value of an existing object. 
        /// </summary>
        /// 
        /// <param name="destinationImage">A <see cref="ImagingImage"/> that is the resulting image. 
        /// The destination image must be the same format as the source image.</param>
        /// 
        /// <param name="rotateFlipType">A <see cref="System.Drawing.RotateFlipType"/> member specifying the type of 
        /// rotation and flip.</param>
        /// 
        public void RotateFlip(ImagingImage destinationImage, RotateFlipType rotateFlipType)
        {
            RotateFlip(0, 0, destinationImage, rotateFlipType);
        }

        /// <summary>
        /// Creates a mirror image or rotates the value of an existing object.
        /// </summary>
        /// 
        /// <param name="destinationX">X coordinate of the top-left corner of the image part which should receive the source image.</param>
        /// <param name="destinationY">Y coordinate of the top-left corner of the image part which should receive the source image.</param>
        /// <param name="destinationImage">A <see cref="ImagingImage"/> that is the resulting image.</param>
        /// <param name="rotateFlipType">A <see cref="System.Drawing.RotateFlipType"/> member specifying the type of 
        /// rotation and flip.</param>
        public void RotateFlip(int destinationX, int destinationY, ImagingImage destinationImage, RotateFlipType rotateFlipType)
        {
            int originX;
            int originY;
            int dxSourceXStep;
            int dySourceYStep;
            int dxSourceYStep;
            int dySourceXStep;

            // An empty source returns before the rotate type, the destination or its format is
            // checked, so even a null destination is accepted here.
            if (Height == 0 || Width == 0)
                return;

            switch (rotateFlipType)
            {
                case RotateFlipType.RotateNoneFlipNone:
                    {
                        int width = Width;

                        // Origin is at the top left corner of destination image
                        originX = 0;
                        originY = 0;

                        // The steps tell RotateFlipCore how far the destination point moves per
                        // source pixel (XStep) and per source row (YStep). In every case the YStep
                        // equals -width times the XStep plus one unit of row movement. For
                        // example, with no rotation a 100-pixel row moves x by +100, so the row
                        // step of -100 brings x back and dy +1 moves down one line.
                        dxSourceXStep = 1;
                        dySourceXStep = 0;

                        dxSourceYStep = -width;
                        dySourceYStep = 1;

                        break;
                    }
                case RotateFlipType.Rotate90FlipNone:
                    {
                        int height = Height;
                        int width = Width;

                        // Origin is at the top right corner of destination image
                        originX = height - 1;
                        originY = 0;

                        // Walking along a source row moves down the destination (dy +1). The row
                        // step of -width undoes that walk, and dx -1 moves to the next column to
                        // the left.
                        dxSourceXStep = 0;
                        dySourceXStep = 1;

                        dxSourceYStep = -1;
                        dySourceYStep = -width;

                        break;
                    }
                case RotateFlipType.Rotate180FlipNone:
                    {
                        int width = Width;
                        int height = Height;

                        // Origin is at the bottom right corner of destination image
                        originX = width - 1;
                        originY = height - 1;

                        dxSourceXStep = -1;
                        dySourceXStep = 0;

                        dxSourceYStep = width;
                        dySourceYStep = -1;

                        break;
                    }
                case RotateFlipType.Rotate270FlipNone:
                    {
                        int width = Width;

                        // Origin is at the left bottom corner of destination image
                        originX = 0;
                        // Rotation by 270 makes the destination Width pixels tall. Source pixel
                        // (0, 0) lands in its bottom row, Width - 1, and walking a source row
                        // moves up.
                        originY = width - 1;

                        dxSourceXStep = 0;
                        dySourceXStep = -1;

                        dxSourceYStep = 1;
                        dySourceYStep = width;

                        break;
                    }
                case RotateFlipType.RotateNoneFlipX:
                    {
                        int width = Width;

                        // Origin is top right of destination image
                        originX = width - 1;
                        originY = 0;

                        dxSourceXStep = -1;
                        dySourceXStep = 0;

                        dxSourceYStep = width;
                        dySourceYStep = 1;

                        break;
                    }
                case RotateFlipType.Rotate180FlipX:
                    {
                        int width = Width;
                        int height = Height;

                        // Origin is bottom left of destination image
                        originX = 0;
                        originY = height - 1;

                        dxSourceXStep = 1;
                        dySourceXStep = 0;

                        dxSourceYStep = -width;
                        dySourceYStep = -1;

                        break;
                    }
                default:
                    throw new NotSupportedException("RotateFlipType not supported");
            }

            // This check runs after the switch, so an unsupported rotate type throws
            // NotSupportedException before any format mismatch is reported. Unlike CopyTo, only
            // sample count and resolution must match, not the runtime type.
            if (destinationImage.SamplesPerPixel != SamplesPerPixel ||
                destinationImage.SampleResolution != SampleResolution)
            {
                throw new ArgumentException("Incompatible destinationImage");
            }

            // The origin is folded into the destination start point before the delegates capture
            // it. Every partition then works from the same shifted origin and differs only in its
            // first source row.
            destinationX += originX;
            destinationY += originY;

            // Partitioning follows source rows. The caller runs the last partition, including any
            // remainder rows, while the others run on the thread pool.
            int numThreads = Math.Min(Height, DefaultThreadCount);
            int partitionHeight = Height / numThreads;

            int done = numThreads - 1;
            System.Threading.ManualResetEvent mre = null;
            object locker = new object();

            if (numThreads > 1)
            {
                mre = new ManualResetEvent(false);

                for (int i = 0; i < numThreads - 1; i++)
                {
                    lock (locker)
                    {
                        int dySource = i * partitionHeight;
                        // localHeight and dySource are captured as per-iteration locals so that
                        // queued items do not share a changing variable.
                        int localHeight = partitionHeight;
                        ThreadPool.QueueUserWorkItem(delegate
                                                         {
                                                             RotateFlipCore(destinationX, destinationY, destinationImage,
                                                                            originX, originY, dySource, localHeight,
                                                                            dxSourceXStep, dySourceXStep, dxSourceYStep,
                                                                            dySourceYStep);
                                                             if (Interlocked.Decrement(ref done) == 0)
                                                                 mre.Set();
                                                         }
                            );
                    }
                }
            }

            int currentDYSource = (numThreads - 1) * partitionHeight;
            RotateFlipCore(destinationX, destinationY, destinationImage,
                           originX, originY, currentDYSource, Height - currentDYSource,
                           dxSourceXStep, dySourceXStep, dxSourceYStep, dySourceYStep);

            if (mre != null)
            {
                mre.WaitOne();
                mre.Close();
            }
        }

        /// <summary>
        /// Copies region of unmanaged image to .NET bitmap object.
        /// </summary>
        /// 
        /// <param name='imgX'>X coordinate of the top-left corner of the image part to copy to
        /// the Bitmap object.</param>
        /// <param name='imgY'>Y coordinate of the top-left corner of the image part to copy to
        /// the Bitmap object.</param>
        /// <param name='width'>Width of the part of unmanaged image to copy to Bitmap object.</param>
        /// <param name='height'>Height of the part of unmanaged image to copy to Bitmap object.</param>
        /// <param name='bmp'><see cref='System.Drawing.Bitmap'/> object to copy the pixed into.</param>
        /// <param name='bmpX'>X coordinate of the top-left corner of the part in the Bitmap object to
        /// copy the pixels into.</param>
        /// <param name='bmpY'>Y coordinate of the top-left corner of the part in the Bitmap object to
        /// copy the pixels into.</param>
        /// 
        /// <remarks><para>Copies region of unmanaged image to .NET bitmap object.</para></remarks>
        /// 
        /// <exception cref='ArgumentNullException'>Destination image is not set - it is <see langword="null"/>.</exception>
        /// <exception cref='ArgumentException'>Destination image must have the same pixel format as source image or the image source coordiantes and/or its size
        /// is not valid for the source image.</exception>
        /// 
        public virtual void ToBitmap(int imgX, int imgY, int width, int height, Bitmap bmp, int bmpX, int bmpY)
        {
            // Subclasses that support Bitmap output override this method.
            // ValidateToBitmapArguments holds the matching range checks for them.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copies the whole image to .NET <see cref="System.Drawing.Bitmap"/>.
        /// </summary>
        /// 
        /// <param name="bmp"><see cref="System.Drawing.Bitmap"/> object to copy the pixed into, so the <paramref name="bmp"/> 
        /// image must be big enough to accept the whole unmanaged image.</param>
        /// 
        /// <exception cref="ArgumentNullException">Destination image is not set - it is <see langword="null"/>.</exception>
        /// <exception cref='ArgumentException'>Destination image must have the same pixel format as source image or its size
        /// is too small for the source image.</exception>
        /// 
        /// <remarks><para>The method copies the whole unmanaged image to .NET <see cref="System.Drawing.Bitmap"/> object.</para></remarks>
        /// 
        public void ToBitmap(Bitmap bmp)
        {
            ToBitmap(0, 0, Width, Height, bmp, 0, 0);
        }

        /// <summary>
        /// Converts part of unmanaged image to .NET <see cref="System.Drawing.Bitmap"/>.
        /// </summary>
        /// 
        /// <param name='x'>X coordinate on the unmanaged image to start conversion from.</param>
        /// <param name='y'>Y coordinate on the unmanaged image to start conversion from.</param>
        /// <param name='width'>Width of image area to be converted.</param>
        /// <param name='height'>Height of image area to be converted.</param>
        /// 
        /// <returns>Returns converted .NET <see cref="System.Drawing.Bitmap"/>.</returns>
        /// 
        /// <remarks><para>The desired image area is converted to .NET Bitmap object.</para></remarks>
        /// 
        public Bitmap ToBitmap(int x, int y, int width, int height)
        {
            // The bitmap is always 32bpp RGB at the region's size, and the region is drawn at its
            // origin. The base ToBitmap overload throws NotSupportedException, so this works only
            // where a subclass overrides it.
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppRgb);
            ToBitmap(x, y, width, height, bmp, 0, 0);

            return bmp;
        }

        /// <summary>
        /// Converts unmanaged image to .NET <see cref="System.Drawing.Bitmap"/>.
        /// </summary>
        /// 
        /// <returns>Returns converted .NET <see cref="System.Drawing.Bitmap"/>.</returns>
        /// 
        /// <remarks><para>The whole unmanaged image is converted to .NET Bitmap object.</para></remarks>
        /// 
        public Bitmap ToBitmap()
        {
            return ToBitmap(0, 0, Width, Height);
        }

        /// <summary>
        /// Copies region of unmanaged image to Windows DIB section.
        /// </summary>
        /// 
        /// <param name='imgX'>X coordinate of the top-left corner of the image part to copy to
        /// the Windows DIB section.</param>
        /// <param name='imgY'>Y coordinate of the top-left corner of the image part to copy to
        /// the Windows DIB section.</param>
        /// <param name='width'>Width of the part of unmanaged image to copy to Windows DIB section.</param>
        /// <param name='height'>Height of the part of unmanaged image to copy to Windows DIB section.</param>
        /// <param name='bmp'>DibSection object</param>
        /// <param name='bmpX'>X coordinate of the top-left corner of the part in Windows DIB section to
        /// copy the pixels into.</param>
        /// <param name='bmpY'>Y coordinate of the top-left corner of the part in Windows DIB section to
        /// copy the pixels into.</param>
        /// 
        /// <remarks><para>Copies region of unmanaged image to Windows DIB section.</para></remarks>
        /// 
        /// <exception cref='ArgumentNullException'>Destination image is not set - it is <see langword="null"/>.</exception>
        /// <exception cref='ArgumentException'>Destination image must have the same pixel format as source image or the image source coordiantes and/or its size
        /// is not valid for the source image.</exception>

        public void ToDibSection(int imgX, int imgY, int width, int height, DibSection bmp, int bmpX, int bmpY)
        {
            // MergeOperation value 0 is passed as the default when no operation is given.
            ToDibSection(imgX, imgY, width, height, bmp, bmpX, bmpY, 0);
        }

        /// <summary>
        /// Copies the whole image to Windows GDI DIB section.
        /// </summary>
        /// 
        /// <param name="bmp"><see cref="DibSection"/> object to copy the pixed into, so the <paramref name="bmp"/> 
        /// image must be big enough to accept the whole unmanaged image.</param>
        /// 
        /// <exception cref="ArgumentNullException">Destination image is not set - it is <see langword="null"/>.</exception>
        /// <exception cref='ArgumentException'>Destination image must have the same pixel format as source image or its size
        /// is too small for the source image.</exception>
        /// 
        /// <remarks><para>The method copies the whole unmanaged image to Windows GDI DIB section.</para></remarks>
        /// 
        public void ToDibSection(DibSection bmp)
        {
            ToDibSection(0, 0, Width, Height, bmp, 0, 0);
        }

        /// <summary>
        /// Converts part of unmanaged image to Windows GDI DIB section.
        /// </summary>
        /// 
        /// <param name="imgX">X coordinate of the top-left corner of the image part to copy to
        /// the Windows DIB section.</param>
        /// <param name="imgY">Y coordinate of the top-left corner of the image part to copy to
        /// the Windows DIB section.</param>
        /// <param name="width">Width of the part of unmanaged image to copy to Windows DIB section.</param>
        /// <param name="height">Height of the part of unmanaged image to copy to Windows DIB section.</param>
        /// <param name="bmpX">X coordinate of the top-left corner of the part in Windows DIB section to
        /// copy the pixels into.</param>
        /// <param name="bmpY">Y coordinate of the top-left corner of the part in Windows DIB section to
        /// copy the pixels into.</param>
        /// 
        /// <returns>Returns Windows GDI DIB section.</returns>
        ///
        /// <remarks><para>The desired image area is converted to Windows GDI DIB section.</para></remarks>
        /// 
        public DibSection ToDibSection(int imgX, int imgY, int width, int height, int bmpX, int bmpY)
        {
            // The DIB section is exactly width by height, and validation requires bmpX + width and
            // bmpY + height to fit inside it.
            DibSection bmp = new DibSection(width, height);
            ToDibSection(imgX, imgY, width, height, bmp, bmpX, bmpY);
            return bmp;
        }

        /// <summary>
        /// Converts unmanaged image to Windows GDI DIB section.
        /// </summary>
        /// 
        /// <returns>Returns Windows GDI DIB section.</returns>
        /// 
        /// <remarks><para>The whole unmanaged image is converted to Windows GDI DIB section.</para></remarks>
        /// 
        public DibSection ToDibSection()
        {
            return ToDibSection(0, 0, Width, Height, 0, 0);
        }

        /// <summary>
        /// Copies the whole image to Windows GDI DIB section using the specified merge operation.
        /// </summary>
        /// <param name="bmp">DibSection object to copy the pixels into.</param>
        /// <param name="op">Operation used to merge the image pixels with the DIB section pixels.</param>
        public void ToDibSection(DibSection bmp, MergeOperation op)
        {
            ToDibSection(0, 0, Width, Height, bmp, 0, 0, op);
        }

        public virtual void ToDibSection(int imgX, int imgY, int width, int height, DibSection bmp, int bmpX, int bmpY, MergeOperation op)
        {
            // Arguments are validated before the core call, so ToDibSectionCore can assume both
            // rectangles are in range and bmp is not null.
            ValidateToDibSectionArguments(imgX, imgY, width, height, bmp, bmpX, bmpY);
            ToDibSectionCore(imgX, imgY, width, height, bmp, bmpX, bmpY, op);
        }

        #region ValidateParameters
        protected virtual void ValidateToDibSectionArguments(int imgX, int imgY, int width, int height, DibSection bmp, int bmpX, int bmpY)
        {
            if (bmp == null)
                throw new ArgumentNullException();

            // Start coordinates must lie strictly inside both images even when width or height is
            // 0, so an empty image cannot be rendered.
            if (imgX < 0 || imgX >= Width)
                throw new ArgumentException();

            if (imgY < 0 || imgY >= Height)
                throw new ArgumentException();

            if (bmpX < 0 || bmpX >= bmp.Width)
                throw new ArgumentException();

            if (bmpY < 0 || bmpY >= bmp.Height)
                throw new ArgumentException();

            // The region must fit in both the source image and the DIB section from their
            // respective start points.
            if (width < 0 || (imgX + width) > Width || (bmpX + width) > bmp.Width)
                throw new ArgumentException();

            if (height < 0 || (imgY + height) > Height || (bmpY + height) > bmp.Height)
                throw new ArgumentException();
        }

        protected virtual void ValidateToBitmapArguments(int imgX, int imgY, int width, int height, Bitmap bmp, int bmpX, int bmpY)
        {
            if (bmp == null)
                throw new ArgumentNullException();

            // This follows the same rules as ValidateToDibSectionArguments, applied to a GDI+
            // Bitmap.
            if (imgX < 0 || imgX >= Width)
                throw new ArgumentException();

            if (imgY < 0 || imgY >= Height)
                throw new ArgumentException();

            if (bmpX < 0 || bmpX >= bmp.Width)
                throw new ArgumentException();

            if (bmpY < 0 || bmpY >= bmp.Height)
                throw new ArgumentException();

            if (width < 0 || (imgX + width) > Width || (bmpX + width) > bmp.Width)
                throw new ArgumentException();

            if (height < 0 || (imgY + height) > Height || (bmpY + height) > bmp.Height)
                throw new ArgumentException();
        }
        #endregion
    }
}
