/*
 * Holds integer counts for a power-of-two number of bins and computes statistics over those counts
 * lazily. The statistics stay cached until InvalidateStatistics marks them stale. Bins exposes the
 * live array, so anyone who changes counts through it must invalidate before reading Statistics or
 * Max again.
 */
using System;

namespace Obroria.Imaging
{
    public class Histogram
    {
        private int[] _bins;
        private float _binSize;
        private CollectionStatistics _statistics;
        private bool _statisticsInvalidated = true;

        public Histogram(int binCount)
            : this(binCount, 1)
        {

        }
        public Histogram(int binCount, float binSize)
        {
            // Accepts 2 to 4,194,304 bins. The power-of-two check truncates the base-2 log and
            // rebuilds the value: 96 gives a log of 6.58, truncated to 6, and 64 differs from 96,
            // so it throws.
            if (binCount < 2 || binCount > 1 << 22)
                throw new ArgumentOutOfRangeException();
            if ((1 << (int)Math.Log(binCount, 2)) != binCount)
                throw new ArgumentException();
            _bins = new int[binCount];
            _binSize = binSize;
        }
        public int[] Bins
        {
            get { return _bins; }
        }
        public float BinSize
        {
            get { return _binSize; }
        }
        public int BinCount
        {
            get { return _bins.Length; }
        }
        public IBaseStatistics Statistics
        {
            get
            {
                if (_statisticsInvalidated)
                    RefreshStatistics();
                return _statistics;
            }
        }
        /// <summary>
        /// The Max of the statistics computed over the bin counts, truncated to int; reading it
        /// refreshes stale statistics first.
        /// </summary>
        public int Max
        {
            get { return (int)this.Statistics.Max; }
        }
        /// <summary>
        /// Returns the lowest index among the bins that share the highest count, and 0 when every
        /// bin is empty.
        /// </summary>
        public int IndexOfMax
        {
            get
            {
                int bc = _bins.Length;
                int m = _bins[0];
                int idx = 0;

                for (int i = 1; i < bc; i++)
                {
                    if (_bins[i] > m)
                    {
                        m = _bins[i];
                        idx = i;
                    }
                }
                return idx; // we dont care if (m == 0) or not!
            }
        }

        public void InvalidateStatistics()
        {
            _statisticsInvalidated = true;
        }
        public void RefreshStatistics()
        {
            this._statistics = CollectionStatisticsExtender.GetStatistics(_bins);
            _statisticsInvalidated = false;
        }
        public int GetCount(int binIndex)
        {
            if (binIndex < 0 || binIndex >= _bins.Length)
                throw new ArgumentException();
            return _bins[binIndex];
        }
        /// <summary>
        /// Sums the bins from start to end inclusive. Both indices must be valid and start may not
        /// exceed end, so GetCount(3, 3) equals GetCount(3).
        /// </summary>
        public int GetCount(int binStartIndex, int binEndIndex)
        {
            if (binStartIndex < 0 || binStartIndex >= _bins.Length)
                throw new ArgumentException();
            if (binEndIndex < 0 || binEndIndex >= _bins.Length)
                throw new ArgumentException();
            if (binStartIndex > binEndIndex)
                throw new ArgumentException();

            int count = 0;
            for (int i = binStartIndex; i <= binEndIndex; i++)
            {
                count += _bins[i];
            }
            return count;
        }
    }
}
