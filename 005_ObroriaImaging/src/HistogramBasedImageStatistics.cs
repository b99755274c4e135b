namespace Obroria.Imaging
{
	using System;
	using System.Diagnostics;

	/// <summary>
	/// Base class to calculate image statistics, that are based on the image histogram.
	/// </summary>
	public abstract class HistogramBasedImageStatistics : ImagingImageStatistics
	{
		protected HistogramBasedImageStatistics (IImagingImage image, RegionOfInterest regionOfInterest)
			: base (image, regionOfInterest)
		{
		}

		/// <summary>
		/// The histogram is dropped along with the base statistics, so the next update rebuilds it
		/// instead of reading bins from before the change.
		/// </summary>
		protected override void InvalidateStatistics()
		{
			base.InvalidateStatistics();
			this.InvalidateHistogram();
		}

		protected override void UpdateStatitisticsCore()
		{
			this.UpdateHistogram();
			int[] histogramData = this.Histogram.Bins;
			// Thresholds at the float limits mean "no bound". Other thresholds are rounded inward
			// to whole bins, so only bins fully inside the range count: 10.2 starts at bin 11, and
			// 200.7 ends at bin 200.
			float binSize = this.Histogram.BinSize;
			uint low = (this.LowThreshold / binSize > 0) ? (uint)Math.Ceiling(this.LowThreshold / binSize) : 0;
			uint high = (this.HighThreshold / binSize < histogramData.Length - 1) ? (uint)Math.Floor(this.HighThreshold / binSize) : (uint)histogramData.Length - 1;

			int count = 0;
			long sum = 0;
			double squaredSum = 0;

			for (uint i = low; i <= high; i++)
			{
				count += histogramData[i];
				// uint times int is computed as long in C#, so a single term cannot overflow int.
				// The squared sum goes to double because i*i*count can exceed long.
				sum += i * histogramData[i];
				squaredSum += (double)i * i * histogramData[i];
			}

			// We cannot skip to the first minimum but have to iterate forwards
			uint min;
			// If every bin in range is empty, min stops at high and max stops at low.
			for (min = low; (min < high) && (histogramData[min] == 0); ++min)
				;
			this.Min = min;

			// ... while the maximum can be found from the backwards
			uint max;
			for (max = high; (max > low) && (histogramData[max] == 0); --max)
				;
			this.Max = max;

			this.Count = count;
			this.Sum = sum;
			this.SquaredSum = squaredSum;

			// Sample variance (n - 1) is taken from the running sums. For the values 2 and 4: sum
			// 6, squared sum 20, mean 3, so (20 - 18) / 1 = 2.
			double mean = (double)sum / count;
			this.Variance = (squaredSum - count * mean * mean) / (count - 1);
		}

		public override double GetQuantile (double p)
		{
			if ((p < 0.0) || (p > 1.0))
				throw new ArgumentException ("p");

			UpdateHistogram();
			float binSize = this.Histogram.BinSize;
			// Thresholds are grey values. Dividing by BinSize turns them into bin indices, clamped
			// to [0, Length - 1].
			uint low = (this.LowThreshold / binSize > 0) ? (uint)Math.Ceiling (this.LowThreshold / binSize) : 0;
			uint high = (this.HighThreshold / binSize < this.Histogram.Bins.Length - 1) ? (uint)(Math.Floor (this.HighThreshold / binSize)) : (uint)this.Histogram.Bins.Length - 1;

			// Do a search from the low or high end, depending on where the quantile lies, so who has to search shorter
			uint bin;
			// The search starts from whichever end is nearer to the quantile, so fewer bins are
			// walked.
			if (p <= 0.5)
				bin = GetQuantileForwards (p, low, high);
			else
				bin = GetQuantileBackwards (p, low, high);

			Debug.Assert (bin >= 0);
			return bin * binSize;
		}

		private uint GetQuantileForwards (double p, uint lowThreshold, uint highThreshold)
		{
			int[] histogramData = this.Histogram.Bins;

			int sum = 0;
			// With Count 10 and p 0.25, the target is ceil(2.5) = 3 samples. The result is the bin
			// where the running count first reaches 3. A target of 0 returns the first non-empty
			// bin.
			int quantileSampleCount = (int)Math.Ceiling (this.Count * p);
			uint bin = lowThreshold;
			if (quantileSampleCount == 0)
			{
				while (bin < highThreshold && histogramData[bin] == 0)
					bin++;
			}
			else
			{
				// The loop stops at highThreshold without adding that bin, so the result never
				// passes the upper bound.
				while (bin < highThreshold)
				{
					sum += histogramData[bin];
					if (sum >= quantileSampleCount)
						break;
					bin++;
				}
			}
			return bin;
		}

		private uint GetQuantileBackwards (double p, uint lowThreshold, uint highThreshold)
		{
			int[] histogramData = this.Histogram.Bins;

			int sum = 0;
			// This counts from the top. With Count 10 and p 0.75, it is ceil(2.5) = 3 samples down
			// from high.
			int quantileSampleCount = (int)Math.Ceiling (this.Count * (1.0 - p));
			uint bin = highThreshold;
			if (quantileSampleCount == 0)
			{
				while (bin > lowThreshold && histogramData[bin] == 0)
					bin--;
			}
			else
			{
				while (bin > lowThreshold)
				{
					sum += histogramData[bin];
					if (sum >= quantileSampleCount)
						break;
					bin--;
				}
			}
			return bin;
		}
	}
}
