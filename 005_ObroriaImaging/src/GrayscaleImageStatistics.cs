namespace Obroria.Imaging
{
	using System;
	using System.Drawing;
	using System.Threading;

	/// <summary>
	/// Encapsulates functionality to compute certain statistics from grayscale images. 
	/// </summary>
	public class GrayscaleImageStatistics : HistogramBasedImageStatistics
	{
		/// <summary>
		/// Held as IGrayscaleImage for GetPixels. DisposeImage sets it to null, so no centroid can
		/// be computed after that.
		/// </summary>
		private IGrayscaleImage _image;

		/// <summary>
		/// Creates a new GrayscaleImageStatistics object.
		/// </summary>
		/// <param name="image">The image to compute the statistics for.</param>
		public GrayscaleImageStatistics (IGrayscaleImage image)
			: this (image, null)
		{
		}

		/// <summary>
		/// Creates a new GrayscaleImageStatistics object.
		/// </summary>
		/// <param name="image">The image to compute the statistics for.</param>
		/// <param name="regionOfInterest">The region of interest the statistics for have to be computed.</param>
		public GrayscaleImageStatistics (IGrayscaleImage image, RegionOfInterest regionOfInterest)
			: base (image, regionOfInterest)
		{
			_image = image;
		}

		public PointF Centroid
		{
			// Nothing is cached here. Each read scans the whole region of interest again.
			get { return this.GetCentroidCore (this.LowThreshold, this.HighThreshold); }
		}

		public PointF GetCentroid()
		{
			return this.GetCentroidCore (this.LowThreshold, this.HighThreshold);
		}

		public PointF GetCentroid (double lowThreshold, double highThreshold)
		{
			return this.GetCentroidCore (lowThreshold, highThreshold);
		}

		public override void DisposeImage()
		{
			base.DisposeImage();
			_image = null;
		}

		/// <summary>
		/// Computes the centroid.
		/// </summary>
		/// <remarks>
		/// This method is implemented multi threaded using as many <see cref="Thread"/> instances as there are processor cores available.
		/// </remarks>
		protected PointF GetCentroidCore (double lowThreshold, double highThreshold)
		{
			// The thread count is capped by the region height, so every partition gets at least
			// one row. A height of 3 on 8 cores gives 3 threads.
			int threadCount = Math.Min (this.RegionOfInterest.Height, Environment.ProcessorCount);
			int lastPartition = threadCount - 1;

			PartitionStatistics[] partitionData = new PartitionStatistics[threadCount];

			// Integer division. The remaining rows go to the last partition, which runs on the
			// calling thread. Height 10 on 4 threads gives 2, 2 and 2 rows, then 10 - 6 = 4.
			int partitionHeight = this.RegionOfInterest.Height / threadCount;

			// Counts only the queued work items. The one that brings it to zero sets the event,
			// and the calling thread's own partition is not counted.
			int done = lastPartition;
			ManualResetEvent mre = null;
			object syncObject = new object();
			// An exception of a queued partition, thrown to the caller after the wait.
			Exception error = null;
			if (threadCount > 1)
			{
				mre = new ManualResetEvent (false);
				// Do all but one calls of GetCentroidCore in a thread right now
				for (int i = 0; i < threadCount - 1; i++)
				{
					lock (syncObject)
					{
						int yStart = this.RegionOfInterest.Y + i * partitionHeight;
						// The loop variable is copied so each lambda captures its own partition
						// index.
						var index = i;

						// Queue a work item, that calls GetCentroidCore for a partition and (it its last work item) handles the ResetEvent.
						ThreadPool.QueueUserWorkItem (param =>
						{
							// Computes the sum over a partition
							try { GetCentroidCore (lowThreshold, highThreshold, yStart, partitionHeight, partitionData, index); }
							catch (Exception e) { error = e; }

							// If it is the last work item, set the ManualResetEvent to signal the caller
							if (Interlocked.Decrement (ref done) == 0)
								mre.Set();
						});
					}
				}
			}

			// Call GetCentroidCore for the last partition, that may be bigger
			int yStartLast = this.RegionOfInterest.Y + (threadCount - 1) * partitionHeight;
			GetCentroidCore (lowThreshold, highThreshold, yStartLast, this.RegionOfInterest.Y + this.RegionOfInterest.Height - yStartLast, partitionData, threadCount - 1);

			// Wait for all other threads to complete
			if (mre != null)
			{
				// partitionData is only read after this wait, because queued items write their own
				// slots in it.
				mre.WaitOne();
				mre.Close();
				if (error != null)
					throw error;
			}

			// Sum up all partitions to the centroid
			double sumX = partitionData[lastPartition].SumX;
			double sumY = partitionData[lastPartition].SumY;
			int count = partitionData[lastPartition].PixelCount;
			for (int i = 0; i < lastPartition; i++)
			{
				sumX += partitionData[i].SumX;
				sumY += partitionData[i].SumY;
				count += partitionData[i].PixelCount;
			}

			// Add 0.5 and return
			return new PointF ((float)(sumX / count + 0.5), (float)(sumY / count + 0.5));
		}

		/// <summary>
		/// Computes the centroid for a specific region (vertical partition).
		/// </summary>
		protected virtual void GetCentroidCore (double lowThreshold, double highThreshold, int yStart, int height, PartitionStatistics[] statistics, int partitionIndex)
		{
			// Thresholds are rounded inward, as in the histogram statistics, so non-integer bounds
			// exclude the partial grey value.
			double low = Math.Ceiling (lowThreshold);
			double high = Math.Floor (highThreshold);
			int x = this.RegionOfInterest.X;
			int width = this.RegionOfInterest.Width;
			int y = this.RegionOfInterest.Y;
			int maxY = yStart + height;

			long sumX = 0;
			long sumY = 0;
			int count = 0;

			// Each call allocates its own row buffer, so parallel partitions never share one.
			int[] row = new int[width];

			if (this.RegionOfInterest.Mask == null)
			{
				// ROI is a rectangular area, no masking needed
				for (int ypos = yStart; ypos < maxY; ++ypos)
				{
					// Reads width pixels starting at the region's X. xpos is therefore relative to
					// the region, not to the image.
					_image.GetPixels (x, ypos, row);
					for (int xpos = 0; xpos < width; ++xpos)
					{
						int pixel = row[xpos];

						// Skip if pixel is below or above treshold
						if (pixel < low || pixel > high)
							continue;

						sumX += xpos;
						sumY += ypos;
						count++;
					}
				}
			}

			else
			{
				// Pixels have to be masked and thresholded
				IGrayscaleImage mask = (IGrayscaleImage)(this.RegionOfInterest.Mask);
				int[] maskRow = new int[width];
				for (int ypos = yStart; ypos < maxY; ++ypos)
				{
					_image.GetPixels (x, ypos, row);
					// The mask is addressed relative to the region origin: mask row 0 is image row
					// Y, and mask column 0 is image column X.
					mask.GetPixels (0, ypos - y, maskRow);
					for (int xpos = 0; xpos < width; ++xpos)
					{
						// A zero mask value excludes the pixel whatever its grey value.
						if (maskRow[xpos] == 0)
							continue;

						int pixel = row[xpos];
						if (pixel < low || pixel > high)
							continue;

						sumX += xpos;
						sumY += ypos;
						count++;
					}
				}
			}

			// xpos is relative to the region and ypos is an image row, so only x is shifted.
			statistics[partitionIndex].SumX = sumX + (long)x * count;
			statistics[partitionIndex].SumY = sumY;
			statistics[partitionIndex].PixelCount = count;
		}
	}
}
