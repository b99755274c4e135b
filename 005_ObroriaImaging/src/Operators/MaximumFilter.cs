/*
 * Replaces each pixel with the largest value in its rank-by-rank neighbourhood. It uses an
 * unrolled path for the nine values of a 3-by-3 window and a loop over the window array otherwise.
 */
namespace Obroria.Imaging.Operators
{
    public class MaximumFilter : RankFilterBase2
    {
        private int _sqrRank;

        #region Public Constructors
        public MaximumFilter()
            : this(3)
        {
        }

        public MaximumFilter(int rank)
        {
            base.SetRank(rank);
        }
        #endregion

        #region Protected Methods (3)
        protected override void PreProcess(IImagingImage image, RegionOfInterest roi)
        {
            base.PreProcess(image, roi);

            // The array overload reads _sqrRank, so it depends on PreProcess having run first.
            this._sqrRank = this.Rank * this.Rank;
        }

        protected override int ComputePixel(int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLocalData)
        {
            int max = p11;
            if (p12 > max)
                max = p12;
            if (p13 > max)
                max = p13;
            if (p21 > max)
                max = p21;
            if (p22 > max)
                max = p22;
            if (p23 > max)
                max = p23;
            if (p31 > max)
                max = p31;
            if (p32 > max)
                max = p32;
            if (p33 > max)
                max = p33;

            return max;
        }

        protected override int ComputePixel(int[] data, object threadLocalData)
        {
            // Starting at data[0] means the first loop pass compares it with itself. Example: a
            // window of 3, 9, 4 and six zeros gives 9.
            int max = data[0];

            for (int i = 0; i < this._sqrRank; i++)
            {
                if (data[i] > max)
                    max = data[i];
            }

            return max;
        }
        #endregion
    }
}
