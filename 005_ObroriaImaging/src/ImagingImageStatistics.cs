/*
 * Computes image statistics lazily over a region of interest, using two dirty flags: one for the
 * histogram and one for the derived statistics. Every statistic getter calls Update, which
 * rebuilds the histogram from the image if needed and then has the subclass recompute the
 * statistics through UpdateStatitisticsCore. Changing the region marks both as stale, while
 * changing a threshold marks only the statistics. Subclasses supply the statistics and quantiles,
 * and store their results through the protected internal setters.
 */
using System;

namespace Obroria.Imaging
{
	public abstract class ImagingImageStatistics : IBaseStatistics
	{
		protected abstract void UpdateStatitisticsCore();

		public abstract double GetQuantile(double p);

		#region Constructors

		protected ImagingImageStatistics(IImagingImage image, RegionOfInterest regionOfInterest)
		{
			// With no region given, the whole image is used, e.g. a 640x480 image gives (0, 0,
			// 640, 480); if the image is also null, the region stays null.
			if (regionOfInterest == null && image != null)
				regionOfInterest = new RegionOfInterest(0, 0, image.Width, image.Height);

			_image = image;
			_regionOfInterest = regionOfInterest;
			// The thresholds start at the single-precision extremes, and both flags start set, so
			// the first read computes everything.
			_lowThreshold = Single.MinValue;
			_highThreshold = Single.MaxValue;
			_histogramInvalidated = true;
			_statisticsInvalidated = true;
		}

		#endregion

		#region IStatistics Members

		public virtual void DisposeImage()
		{
			// Statistics are brought up to date before the image is dropped, so cached values stay
			// readable afterwards; a later Invalidate or Refresh then throws from
			// UpdateHistogramCore.
			Update();
			Histogram = null;
			_image = null;
		}

		#endregion

		#region Image

		public IImagingImage Image
		{
			get { return _image; }
		}

		#endregion

		#region RegionOfInterest

		public RegionOfInterest RegionOfInterest
		{
			get { return _regionOfInterest; }
			set
			{
				if (_regionOfInterest != value)
				{
					_regionOfInterest = value;
					InvalidateHistogram();
					InvalidateStatistics();
				}
			}
		}

		#endregion

		#region Thresholds

		public double LowThreshold
		{
			get { return _lowThreshold; }
			set
			{
				if (_lowThreshold != value)
				{
					_lowThreshold = value;

					// Raising the low threshold above the high one pulls the high one up, e.g. low
					// 10 with high 5 makes high 10; the histogram is kept.
					_highThreshold = Math.Max(_lowThreshold, _highThreshold);
					InvalidateStatistics();
				}
			}
		}

		public double HighThreshold
		{
			get { return _highThreshold; }
			set
			{
				if (_highThreshold != value)
				{
					_highThreshold = value;

					// Lowering the high threshold below the low one pulls the low one down to
					// match.
					_lowThreshold = Math.Min(_lowThreshold, _highThreshold);
					InvalidateStatistics();
				}
			}
		}

		#endregion

		#region Histogram

		public Histogram Histogram
		{
			get
			{
				// Only the histogram is refreshed here, not the statistics.
				UpdateHistogram();
				return _histogram;
			}
			protected internal set { _histogram = value; }
		}

		#endregion

		#region Min/Max

		public double Min
		{
			get
			{
				Update();
				return _min;
			}
			protected internal set { _min = value; }
		}

		public double Max
		{
			get
			{
				Update();
				return _max;
			}
			protected internal set { _max = value; }
		}

		public double Range
		{
			get { return Max - Min; }
		}

		#endregion

		#region Mean

		public double Mean
		{
			get
			{
				Update();
				// With zero pixels the mean is reported as 0 instead of dividing by zero.
				return _count != 0 ? _sum/_count : 0;
			}
		}

		#endregion

		#region Count

		public int Count
		{
			get
			{
				Update();
				return _count;
			}
			protected internal set { _count = value; }
		}

		#endregion

		#region Sum

		public double Sum
		{
			get
			{
				Update();
				return _sum;
			}
			protected internal set { _sum = value; }
		}

		#endregion

		#region SquaredSum

		public double SquaredSum
		{
			get
			{
				Update();
				return _squaredSum;
			}
			protected internal set { _squaredSum = value; }
		}

		#endregion

		#region Variance

		public double Variance
		{
			get
			{
				Update();
				return _variance;
			}
			protected internal set { _variance = value; }
		}

		#endregion

		#region StandardDeviation

		public double StandardDeviation
		{
			get { return Math.Sqrt(Variance); }
		}

		#endregion

		#region Noise

		public double Noise
		{
			// Divides by Mean, so with no pixels the double division yields infinity or NaN.
			get { return StandardDeviation/Mean; }
		}

		#endregion

		#region NoiseCharacteristic

		public double NoiseCharacteristic
		{
			get { return Math.Sqrt(Variance/Mean); }
		}

		#endregion

		#region Median

		public double Median
		{
			// The quantile getters all delegate to the subclass's GetQuantile; InterquartileRange
			// makes two separate calls.
			get { return GetQuantile(0.5); }
		}

		#endregion

		#region LowerQuartile

		public double LowerQuartile
		{
			get { return GetQuantile(0.25); }
		}

		#endregion

		#region UpperQuartile

		public double UpperQuartile
		{
			get { return GetQuantile(0.75); }
		}

		#endregion

		#region InterquartileRange

		public double InterquartileRange
		{
			get { return GetQuantile(0.75) - GetQuantile(0.25); }
		}

		#endregion

		#region PartitionStatistics

		/// <summary>
		/// Accumulator fields that subclasses fill per partition while computing statistics.
		/// </summary>
		protected struct PartitionStatistics
		{
			#region Public Fields

			public double Max;
			public double Min;

			public int PixelCount;
			public double PixelSum;


			public double SumV;

			public double SumX;
			public double SumY;

			#endregion
		}

		#endregion

		#region Public Methods

		/// <summary>
		///   Sets the available threshold range.
		/// </summary>
		/// <param name = "low">The minimal allowed threshold.</param>
		/// <param name = "high">The maximal allowed threshold.</param>
		public void SetThresholds(double low, double high)
		{
			// Unlike the property setters, which adjust the other bound, this method rejects
			// negative or inverted bounds and sets both at once.
			if (low < 0) throw new ArgumentException();
			if (high < 0) throw new ArgumentException();
			if (low > high) throw new ArgumentException();

			_lowThreshold = low;
			_highThreshold = high;
			InvalidateStatistics();
		}

		/// <summary>
		///   Invalidates image statistics (i.e. marks existing statistics as outdated).
		/// </summary>
		public void Invalidate()
		{
			// This only marks the data as stale; nothing is recomputed until the next read or
			// Update, whereas Refresh recomputes at once.
			_histogramInvalidated = true;
			_statisticsInvalidated = true;
		}

		/// <summary>
		///   Updates image statistics.
		/// </summary>
		public void Update()
		{
			// The histogram is refreshed first; each step is skipped when its flag is clear.
			UpdateHistogram();
			UpdateStatitistics();
		}

		public void Refresh()
		{
			Invalidate();
			Update();
		}

		#endregion

		#region Members

		#region Statistics

		protected void InvalidateHistogram()
		{
			_histogramInvalidated = true;
		}

		protected virtual void InvalidateStatistics()
		{
			_statisticsInvalidated = true;
		}


		#endregion

		#region Update

		protected void UpdateHistogram()
		{
			if (!_histogramInvalidated)
				return;
			// The flag is cleared only after the core update returns, so if it throws, the next
			// read tries again.
			UpdateHistogramCore();
			_histogramInvalidated = false;
		}

		protected void UpdateStatitistics()
		{
			if (!_statisticsInvalidated)
				return;
			UpdateStatitisticsCore();
			_statisticsInvalidated = false;
		}


		protected virtual void UpdateHistogramCore()
		{
			if (Image == null)
				throw new InvalidOperationException("Update histogramm failed. Null image.");
			// The result is stored through the Histogram setter, which writes the field directly
			// and so does not re-enter UpdateHistogram.
			Histogram = Image.GetHistogram(RegionOfInterest);
		}

		#endregion

		#region Fields

		IImagingImage _image;

		Histogram _histogram;
		bool _histogramInvalidated;
		double _lowThreshold;
		double _highThreshold;

		bool _statisticsInvalidated;
		double _max;
		double _min;
		int _count;
		double _sum;
		double _squaredSum;

		// What region to use for calculating statistics.
		RegionOfInterest _regionOfInterest;
		double _variance;

		#endregion

		#endregion
	}
}
