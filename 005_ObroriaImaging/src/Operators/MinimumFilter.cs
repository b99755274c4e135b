/*
 * Replaces each pixel with the smallest value in its rank-by-rank neighbourhood. It uses an
 * unrolled path for the nine 3-by-3 values and a loop over the window array otherwise.
 */
namespace Obroria.Imaging.Operators
{
    public class MinimumFilter : RankFilterBase2
    {
        private int _sqrRank;

        #region Public Constructors
        public MinimumFilter()
            : this(3)
        {
        }

        public MinimumFilter(int rank)
        {
            base.SetRank(rank);
        }
        #endregion

        #region Protected Methods (3)
        protected override void PreProcess(IImagingImage image, RegionOfInterest roi)
        {
            base.PreProcess(image, roi);

            // The array overload reads this count, so PreProcess must run before it.
            this._sqrRank = this.Rank * this.Rank;
        }

        protected override int ComputePixel(int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLcalData)
        {
            // Example: a window of 7, 2, 5 and six values of 9 gives 2.
            int min = p11;
            if (p12 < min)
                min = p12;
            if (p13 < min)
                min = p13;
            if (p21 < min)
                min = p21;
            if (p22 < min)
                min = p22;
            if (p23 < min)
                min = p23;
            if (p31 < min)
                min = p31;
            if (p32 < min)
                min = p32;
            if (p33 < min)
                min = p33;

            return min;
        }

        protected override int ComputePixel(int[] data, object threadLocalData)
        {
            int min = data[0];

            // The loop covers all _sqrRank entries, and its first pass compares data[0] with
            // itself.
            for (int i = 0; i < this._sqrRank; i++)
            {
                if (data[i] < min)
                    min = data[i];
            }

            return min;
        }
        #endregion
    }
}
