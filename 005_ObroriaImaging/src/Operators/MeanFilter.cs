/*
 * Box average over the rank-by-rank window, using integer division that drops the fraction.
 */
namespace Obroria.Imaging.Operators
{
    public class MeanFilter : RankFilterBase2
    {
        private int _sqrRank;

        #region Public Constructors
        public MeanFilter()
            : this(3)
        {
        }

        public MeanFilter(int rank)
        {
            this.Rank = rank;
        }
        #endregion

        #region Protected Methods (3)
        protected override void PreProcess(IImagingImage image, RegionOfInterest roi)
        {
            base.PreProcess(image, roi);

            this._sqrRank = this.Rank * this.Rank;
        }

        protected override int ComputePixel(int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLocalData)
        {
            // The fixed divisor 9 matches only the 3-by-3 window. Example: nine values summing to
            // 100 give 100 / 9 = 11.
            return (p11 + p12 + p13 + p21 + p22 + p23 + p31 + p32 + p33) / 9;
        }

        protected override int ComputePixel(int[] data, object threadLocalData)
        {
            int sum = 0;

            // calc average
            for (int i = 0; i < this._sqrRank; i++)
                sum += data[i];

            // _sqrRank comes from PreProcess; for rank 5 it divides the sum of 25 values by 25.
            return sum / this._sqrRank;
        }
        #endregion
    }
}
