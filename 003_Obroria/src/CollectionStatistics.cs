/*
 * Computes descriptive statistics over a numeric sequence that is first turned into a double
 * array. Each constructor fills that array and calls CalcStatistics, which in one pass sets Count,
 * Sum, Min, Max and Mean. Variance and the mean square successive difference are computed lazily
 * on first read and then cached. The quantile and trimmed-mean methods share one sorted copy that
 * is built on first use, and all later calculations read the stored array from _startIndex for
 * Count values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obroria
{
    public class CollectionStatistics : BaseStatistics
    {
        /// <summary>
        /// Holds the values in input order; the successive-difference statistic depends on that
        /// order.
        /// </summary>
        private readonly double[] CollectionArray;
        private double[] _sortedArray;
        private double? _variance;
        private double? _meanSquareSuccessiveDifference;
        /// <summary>
        /// Start of the range that CalcStatisticsCore last measured; CalcVariance,
        /// CalcMeanSquareSuccessiveDifference and CreateSortedArray read from it.
        /// </summary>
        private int _startIndex = 0;

        public CollectionStatistics(byte[] array)
        {
            // Array.ConvertAll builds a new array, so later changes to the caller's array are not
            // seen.
            this.CollectionArray = Array.ConvertAll(array, Convert.ToDouble);

            this.CalcStatistics();
        }

        public CollectionStatistics(short[] array)
        {
            this.CollectionArray = Array.ConvertAll(array, Convert.ToDouble);

            this.CalcStatistics();
        }

        public CollectionStatistics(int[] array)
        {
            this.CollectionArray = Array.ConvertAll(array, Convert.ToDouble);

            this.CalcStatistics();
        }

        public CollectionStatistics(long[] array)
        {
            this.CollectionArray = Array.ConvertAll(array, Convert.ToDouble);

            this.CalcStatistics();
        }

        public CollectionStatistics(float[] array)
        {
            this.CollectionArray = Array.ConvertAll(array, Convert.ToDouble);

            this.CalcStatistics();
        }

        public CollectionStatistics(double[] array)
        {
            // The caller's array is kept by reference, so changing it afterwards alters values not
            // yet computed, such as Variance, but not the Sum, Min, Max and Mean already set.
            this.CollectionArray = array;

            this.CalcStatistics();
        }

        public CollectionStatistics(ICollection<byte> array)
        {
            // Sized from Count and filled in enumeration order.
            this.CollectionArray = new double[array.Count];

            int index = 0;
            foreach (byte value in array)
                CollectionArray[index++] = value;

            this.CalcStatistics();
        }

        public CollectionStatistics(ICollection<short> array)
        {
            this.CollectionArray = new double[array.Count];

            int index = 0;
            foreach (short value in array)
                CollectionArray[index++] = value;

            this.CalcStatistics();
        }

        public CollectionStatistics(ICollection<ushort> array)
        {
            this.CollectionArray = new double[array.Count];

            int index = 0;
            foreach (ushort value in array)
                CollectionArray[index++] = value;

            this.CalcStatistics();
        }

        public CollectionStatistics(ICollection<int> array)
        {
            this.CollectionArray = new double[array.Count];

            int index = 0;
            foreach (int value in array)
                CollectionArray[index++] = value;

            this.CalcStatistics();
        }

        public CollectionStatistics(ICollection<long> array)
        {
            this.CollectionArray = new double[array.Count];

            int index = 0;
            foreach (long value in array)
                CollectionArray[index++] = value;

            this.CalcStatistics();
        }

        public CollectionStatistics(ICollection<float> array)
        {
            this.CollectionArray = new double[array.Count];

            int index = 0;
            foreach (float value in array)
            {
                CollectionArray[index++] = value;
            }

            this.CalcStatistics();
        }

        public CollectionStatistics(ICollection<double> array)
        {
            this.CollectionArray = new double[array.Count];

            int index = 0;
            foreach (double value in array)
            {
                CollectionArray[index++] = value;
            }

            this.CalcStatistics();
        }

        /// <summary>
        /// Gets the median of array.
        /// </summary>
        /// <returns>Array median</returns>
        public override double Median
        {
            // Uses the nearest-rank rule of GetQuantile, so for an even Count this is the lower
            // middle value: 4 values give index ceil(2) - 1 = 1, the second smallest.
            get { return this.GetQuantile(0.5); }
        }

        public double LowerQuartile { get { return GetQuantile(0.25); } }

        public double UpperQuartile { get { return GetQuantile(0.75); } }

        public double InterquartileRange { get { return GetQuantile(0.75) - GetQuantile(0.25); } }

        public override double Variance
        {
            get
            {
                if (!this._variance.HasValue)
                    this.CalcVariance();

                if (!this._variance.HasValue)
                    throw new InvalidOperationException();

                return this._variance.Value;
            }
        }

        public double MeanSquareSuccessiveDifference
        {
            get
            {
                if (!this._meanSquareSuccessiveDifference.HasValue)
                    this.CalcMeanSquareSuccessiveDifference();

                if (!this._meanSquareSuccessiveDifference.HasValue)
                    throw new InvalidOperationException();

                return this._meanSquareSuccessiveDifference.Value;
            }
        }


        /// <summary>
        /// Gets the appropriate quantile <see cref="http://en.wikipedia.org/wiki/Quantile" />
        /// </summary>
        /// <param name="p">Percentile</param>
        /// <returns>Quantile</returns>
        public double GetQuantile(double p)
        {
            // p is a fraction in [0, 1], not a percentage.
            if (p < 0 || p > 1)
                throw new ArgumentException("p");

            if (this._sortedArray == null)
                this.CreateSortedArray();

            if (this._sortedArray == null)
                throw new InvalidOperationException();

            // Nearest-rank lookup: with Count = 10 and p = 0.25, ceil(2.5) - 1 = 2, the third
            // smallest value; p = 1 gives index Count - 1, the maximum.
            return this._sortedArray[(int)Math.Ceiling(this.Count * p) - 1];
        }

        /// <summary>
        /// Gets the trimmed mean.
        /// </summary>
        /// <param name="alpha">Number to uncount of head and tail</param>
        /// <exception cref="System.ArgumentException"></exception>
        /// <returns>Midrange minus alpha</returns>
        public double GetAlphaTrimmedMean(int alpha)
        {
            // At most (Count - 1) / 2 values may be dropped from each end, so at least one value
            // is kept; with Count = 10, alpha can be 0 to 4.
            if (alpha < 0 || alpha > (this.Count - 1) / 2)
                throw new ArgumentException("alpha");

            if (this._sortedArray == null)
                this.CreateSortedArray();

            if (this._sortedArray == null)
                throw new InvalidOperationException();

            double sum = 0;
            // Example: 10 sorted values with alpha = 2 sum indices 2 to 7 and divide by 10 - 4 =
            // 6.
            for (int i = alpha; i < _sortedArray.Length - alpha; i++)
                sum += this._sortedArray[i];

            return sum / (this._sortedArray.Length - 2 * alpha);
        }

        protected void CalcStatistics()
        {
            this.CalcStatisticsCore(CollectionArray, 0, CollectionArray.Length);
        }
        /// <summary>
        /// Sorts a copy so that CollectionArray keeps its input order.
        /// </summary>
        private void CreateSortedArray()
        {
            this._sortedArray = new double[this.CollectionArray.Length];
            Array.Copy(this.CollectionArray, this._startIndex, this._sortedArray, 0, this.Count);
            Array.Sort(this._sortedArray);
        }

        /// <summary>
        /// Resets the running totals, the cached variance and the sorted copy before measuring
        /// array from startIndex for count values. With count 0, Mean is 0 / 0, which is NaN, and
        /// Min and Max stay at double.MaxValue and double.MinValue.
        /// </summary>
        protected void CalcStatisticsCore(double[] array, int startIndex, int count)
        {
            int endIndex = startIndex + count;

            this._startIndex = startIndex;
            this.Count = count;

            this.Sum = 0;
            this.Min = double.MaxValue;
            this.Max = double.MinValue;
            _variance = null;
            _sortedArray = null;

            // First pass
            for (int i = startIndex; i < endIndex; i++)
            {
                double value = array[i];
                this.Sum += value;
                if (value < this.Min) this.Min = value;
                if (value > this.Max) this.Max = value;
            }

            this.Mean = this.Sum / count;
        }


        private void CalcVariance()
        {
            int startIndex = this._startIndex;
            int endIndex = this._startIndex + this.Count;
            double sum = 0;
            // Second pass
            for (int i = startIndex; i < endIndex; i++)
            {
                double dif = this.CollectionArray[i] - this.Mean;
                sum += dif * dif;
            }
            // Divides by Count - 1, which gives the sample variance. For [2, 4, 6] the mean is 4,
            // the squared deviations sum to 8 and the variance is 4.
            this._variance = sum / (this.Count - 1);
        }

        /// <summary>
        /// Averages the squared differences between neighbouring values over Count - 1 pairs; for
        /// [1, 3, 6] this is (4 + 9) / 2 = 6.5.
        /// </summary>
        private void CalcMeanSquareSuccessiveDifference()
        {
            int startIndex = this._startIndex;
            // Stops one short of the range end because each step reads element i + 1.
            int endIndex = this._startIndex + this.Count - 1;
            double sum = 0;
            // Second pass
            for (int i = startIndex; i < endIndex; i++)
            {
                sum += (this.CollectionArray[i] - this.CollectionArray[i + 1]) *
                       (this.CollectionArray[i] - this.CollectionArray[i + 1]);
            }
            this._meanSquareSuccessiveDifference = sum / (this.Count - 1);
        }
    }
}
