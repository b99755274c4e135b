/*
 * Smooths a grayscale image by sorting each rank-by-rank neighbourhood, dropping the P lowest and
 * P highest values and averaging the rest. PreProcess fixes the window size and the count of kept
 * values, so it must run before any pixel is computed. PreProcessFilter supplies the scratch array
 * that ComputePixel fills and sorts. One ComputePixel overload covers the unrolled 3-by-3 window
 * and the other covers a window passed as an array.
 */
using System;

namespace Obroria.Imaging.Operators
{
    public class AlphaTrimmedMeanFilter : RankFilterBase2
    {
        /// <summary>
        /// Number of values dropped from each end of the sorted window. It stays 0 unless set
        /// through the two-argument constructor or P, and then the filter is a plain mean.
        /// </summary>
        private int _p;
        private int _sqrRank;
        private int _pointsCount;
        
        #region Public Constructors
        public AlphaTrimmedMeanFilter() : this(3) { }

        public AlphaTrimmedMeanFilter(int rank)
        {
            this.SetRank(rank);
        }

        public AlphaTrimmedMeanFilter(int rank, int p)
        {
            this.SetRank(rank);
            this._p = p;
        }
        #endregion

        #region Public Properties
        public int P
        {
            get { return this._p; }
            set { this._p = value; }
        }
        #endregion

        #region Protected Methods (4)
        protected override void PreProcess(IImagingImage image, RegionOfInterest roi)
        {
            base.PreProcess(image, roi);

            this._sqrRank = this.Rank * this.Rank;
            // With rank 3 and P 1 this gives 9 - 2 = 7 kept values.
            this._pointsCount = _sqrRank - 2 * _p;
        }

        protected override object PreProcessFilter(IImagingImage image, RegionOfInterest roi, IImagingImage destinationImage, int yStart, int yHeight)
        {
            // ComputePixel casts threadLocalData back to an int[] of this length and overwrites it
            // on every call.
            return new int[this._sqrRank];
        }

        protected override int ComputePixel(int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLocalData)
        {
            int[] pixels = (int[])threadLocalData;
            pixels[0] = p11;
            pixels[1] = p12;
            pixels[2] = p13;
            pixels[3] = p21;
            pixels[4] = p22;
            pixels[5] = p23;
            pixels[6] = p31;
            pixels[7] = p32;
            pixels[8] = p33;

            Array.Sort(pixels);

            int sum = 0;

            
            // Example: the sorted window {0,10,10,10,10,10,10,10,255} with P 1 sums indices 1 to 7
            // to get 70, and 70 / 7 = 10, so both outliers are dropped.
            for (int i = _p; i < _sqrRank - _p; i++)
                sum += pixels[i];

            return sum / _pointsCount;
        }

        protected override int ComputePixel(int[] data, object threadLocalData)
        {
            int[] pixels = (int[])threadLocalData;

            for (int i = 0; i < this._sqrRank; i++)
                pixels[i] = data[i];
            Array.Sort(pixels);

            int sum = 0;
            for (int i = _p; i < _sqrRank - _p; i++)
                sum += pixels[i];

            return (ushort)(sum / _pointsCount);
        }
        #endregion
    }
}
