namespace Obroria.Imaging
{
    using System;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Gets the statistics of a <see cref="GrayscaleImage31Bps"/> object.
    /// </summary>
    /// <threadsafety static="true" instance="true"/>
    public class GrayscaleImage31BpsStatistics : ImagingImageStatistics
    {
        GrayscaleImage31Bps _image;

        /// <summary>
        /// Initializes a new instance of the <see cref="GrayscaleImage31BpsStatistics"/> class.
        /// </summary>
        /// <param name="image">A <see cref="GrayscaleImage31Bps"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="image"/> is a null reference (Nothing in Visual Basic).</exception>
        public GrayscaleImage31BpsStatistics(GrayscaleImage31Bps image)
            : this(image, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GrayscaleImage31BpsStatistics"/> class.
        /// </summary>
        /// <param name="image">A <see cref="GrayscaleImage31Bps"/>.</param>
        /// <param name="regionOfInterest">A <see cref="RegionOfInterest"/> that defines the aera of the image the statistics are get from.</param>
        /// <exception cref="ArgumentNullException"><paramref name="image"/> is a null reference (Nothing in Visual Basic).</exception>        
        public GrayscaleImage31BpsStatistics(GrayscaleImage31Bps image, RegionOfInterest regionOfInterest)
            : base(image, regionOfInterest)
        {
            _image = image;
        }

        /// <summary>
        /// Disposes any cached components.
        /// </summary>
        public override void DisposeImage()
        {
            base.DisposeImage();
            _image = null;
        }

        /// <summary>
        /// Gets, updates and caches the actual statistic values.
        /// </summary>
        protected override void UpdateStatitisticsCore()
        {
            // The histogram covers the whole region and is built before the partitions run. The
            // thresholds applied below do not affect it.
            Histogram = _image.GetHistogram(RegionOfInterest);

            // There are never more partitions than rows, so each partition gets at least one row.
            // For example, a 3-row region on 8 processors gives 3 partitions.
            int partitionCount = Math.Min(RegionOfInterest.Height, Environment.ProcessorCount);
            // Only the queued partitions decrement this counter. The calling thread computes the
            // last partition itself, so that partition is not counted.
            int done = partitionCount - 1;

            PartitionStatistics[] partitionData = new PartitionStatistics[partitionCount];

            // Integer division leaves the remainder rows to the last partition. For example, 10
            // rows over 4 partitions gives 2, 2, 2 and 4 rows.
            int partitionHeight = RegionOfInterest.Height / partitionCount;

            ManualResetEvent mre = null;
            object syncRoot = new object();
            // An exception of a queued partition, thrown to the caller after the wait.
            Exception error = null;
            if (partitionCount > 1)
            {
                mre = new ManualResetEvent(false);
                for (int i = 0; i < partitionCount - 1; ++i)
                {
                    lock (syncRoot)
                    {
                        // Copy the loop counter so that each queued delegate captures its own
                        // partition index, not the shared loop variable.
                        int index = i;
                        int yStart = RegionOfInterest.Y + index * partitionHeight;
                        ThreadPool.QueueUserWorkItem(param =>
                        {
                            try { CalcStatisticsPartition(yStart, partitionHeight, partitionData, index); }
                            catch (Exception e) { error = e; }
                            // Whichever worker brings the counter to zero signals the event, no
                            // matter which order the workers finish in.
                            if (Interlocked.Decrement(ref done) == 0)
                                mre.Set();
                        });
                    }
                }
            }

            var lastYStart = RegionOfInterest.Y + (partitionCount - 1) * partitionHeight;
            // The last partition's height runs to the region's bottom edge, so it also takes the
            // remainder rows left by the integer division.
            CalcStatisticsPartition(lastYStart, RegionOfInterest.Y + RegionOfInterest.Height - lastYStart, partitionData, partitionCount - 1);
            if (mre != null)
            {
                // Wait here because the workers write into partitionData. Reading it before the
                // signal could see unfilled slots.
                mre.WaitOne();
                mre.Close();
                if (error != null)
                    throw error;
            }

            // Start from the last partition, which always exists, then fold in the others. This
            // works even when only one partition was used.
            double pixelSum = partitionData[partitionCount - 1].PixelSum;
            double sumV = partitionData[partitionCount - 1].SumV;
            double min = partitionData[partitionCount - 1].Min;
            double max = partitionData[partitionCount - 1].Max;
            int pixelCount = partitionData[partitionCount - 1].PixelCount;
            for (int i = 0; i < partitionCount - 1; ++i)
            {
                pixelSum += partitionData[i].PixelSum;
                sumV += partitionData[i].SumV;
                min = Math.Min(partitionData[i].Min, min);
                max = Math.Max(partitionData[i].Max, max);
                pixelCount += partitionData[i].PixelCount;
            }

            Min = min;
            Max = max;
            Count = pixelCount;
            Sum = pixelSum;
            SquaredSum = sumV;

            double avg = pixelSum / pixelCount;
            // Sample variance from running sums: (sum of squares - n * mean squared) / (n - 1).
            // For example, values 1, 2, 3 give sum 6 and squares 14, so (14 - 3 * 4) / 2 = 1.
            Variance = (sumV - pixelCount * avg * avg) / (pixelCount - 1);
        }

        private void CalcStatisticsPartition(int yStart, int height, PartitionStatistics[] statistics, int partitionIndex)
        {
            // Only masks that implement IGrayscaleImage are supported, since the mask is read as
            // pixel rows.
            if (RegionOfInterest.Mask != null && RegionOfInterest.Mask as IGrayscaleImage == null)
                throw new NotSupportedException();

            // Rounding inward makes fractional thresholds act as inclusive integer bounds. For
            // example, 2.3 and 7.8 accept 3 through 7. The high threshold is clamped first so that
            // an infinite value does not overflow the cast.
            int localLowThreshold = (int)Math.Ceiling(LowThreshold);
            int localHighThreshold = (int)Math.Floor(Math.Min(HighThreshold, Int32.MaxValue));

            int left = RegionOfInterest.X;
            int width = RegionOfInterest.Width;
            int bottom = yStart + height;

            // statistics
            int min = Int32.MaxValue;
            int max = 0;
            // Use 64-bit accumulators, and widen each value before squaring. A single 2^30 value
            // squared is 2^60, which does not fit in an int.
            long pixelSum = 0;
            long sumV = 0;
            int pixelCount = 0;

            // Each partition owns its own row buffers, so concurrent partitions never share a
            // scanline.
            int[] scanline = new int[width];

            if (RegionOfInterest.Mask == null)
            {
                for (int y = yStart; y < bottom; ++y)
                {
                    _image.GetPixels(left, y, scanline);
                    for (int x = 0; x < width; ++x)
                    {
                        int value = scanline[x];
                        if (value < localLowThreshold || value > localHighThreshold)
                            continue;

                        if (value < min)
                            min = value;
                        if (value > max)
                            max = value;

                        pixelSum += value;
                        sumV += (long)value * value;
                        ++pixelCount;
                    }
                }
            }
            else
            {
                IGrayscaleImage mask = (IGrayscaleImage)RegionOfInterest.Mask;
                int roiY = RegionOfInterest.Y;
                int[] maskScanline = new int[width];

                for (int y = yStart; y < bottom; ++y)
                {
                    _image.GetPixels(left, y, scanline);
                    // The mask is addressed relative to the region: mask row 0 is the region's top
                    // row, and mask column 0 is its left edge. A mask value of 0 excludes the
                    // pixel.
                    mask.GetPixels(0, y - roiY, maskScanline);

                    for (int x = 0; x < width; ++x)
                    {
                        if (maskScanline[x] == 0)
                            continue;
                        
                        int value = scanline[x];
                        if (value < localLowThreshold || value > localHighThreshold)
                            continue;

                        if (value < min)
                            min = value;
                        if (value > max)
                            max = value;

                        pixelSum += value;
                        sumV += (long)value * value;
                        ++pixelCount;
                    }
                }
            }

            // Each partition writes only its own slot, so the array needs no locking.
            statistics[partitionIndex].Min = min;
            statistics[partitionIndex].Max = max;
            statistics[partitionIndex].PixelSum = pixelSum;
            statistics[partitionIndex].SumV = sumV;
            statistics[partitionIndex].PixelCount = pixelCount;
        }        


        /// <summary>
        /// Gets the quantile for the given cumulated probability.
        /// </summary>
        /// <param name="p">The cumulated probability [0.0, 1.0]</param>
        /// <returns>The quantile for probability <paramref name="p"/> based on the pixels within the image.</returns>
        /// <remarks>
        /// The <see cref="GetQuantile"/> requires sorting of the pixels within the image
        /// which may be time consuming. Use it wisely.
        /// </remarks>
        public override double GetQuantile(double p)
        {
            if (p < 0.0 || p > 1.0)
                throw new ArgumentException("p");
            if (Image == null)
                throw new InvalidOperationException("Quantile calculation failed. No Image available.");

            // Refresh the statistics first so that Count and Max match the current thresholds
            // before they are used below.
            UpdateStatitistics();

            // Read the region's pixels whose mask is set into one buffer and sort it ascending, so
            // the accepted values form one contiguous run starting at index i.
            int[] scanline = new int[RegionOfInterest.PixelCount];

            _image.GetPixels(RegionOfInterest, scanline);
            if (RegionOfInterest.Mask != null)
            {
                int[] mask = new int[scanline.Length];
                ((IGrayscaleImage)RegionOfInterest.Mask).GetPixels(new RegionOfInterest(0, 0, RegionOfInterest.Width, RegionOfInterest.Height), mask);
                scanline = scanline.Where((value, k) => mask[k] != 0).ToArray();
            }
            Array.Sort(scanline);

            // A low threshold of zero or below is treated as 0.
            int localLowThreshold = LowThreshold > 0 ? (int)Math.Ceiling(LowThreshold) : 0;
            // to prevent exception within "(int)Math.Floor(HighThreshold)" since implicit conversion overflows if HighThreshold is infinity
            int localHighThreshold = HighThreshold < Max ? (int)Math.Floor(HighThreshold) : scanline[scanline.Length - 1];

            int i = 0;
            // Skip the sorted values below the low threshold. The first value at or above it marks
            // where the counted run begins.
            while (scanline[i] <= localHighThreshold)
            {
                if (scanline[i] < localLowThreshold)
                {
                    ++i;
                    continue;
                }

                // The offset is p times Count, or Count - 1 when Count is even. For example, p 0.5
                // gives offset 2 for Count 5 and offset 1 (truncated from 1.5) for Count 4.
                int odd = Count % 2 == 0
                    ? Count - 1
                    : Count;

                // p of exactly 1.0 returns the last counted value, at i + Count - 1.
                return p == 1.0
                    ? scanline[i + Count - 1]
                    : scanline[(int)(i + p * odd)];
            }
            return 0; // may be impossible case
        }
    }
}
