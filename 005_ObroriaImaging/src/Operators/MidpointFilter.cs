/*
 * Replaces each pixel with the midpoint of the smallest and largest values in its rank-by-rank
 * window. It uses an unrolled path for 3-by-3 and a loop over the window array otherwise.
 * PreProcess stores rank squared for the loop, so it must run before the array overload.
 */
namespace Obroria.Imaging.Operators
{
    public class MidpointFilter : RankFilterBase2
    {
        private int _sqrRank;

        #region Public Constructors
        public MidpointFilter()
            : this(3)
        {
        }

        public MidpointFilter(int rank)
        {
            base.SetRank(rank);
        }
        #endregion

        #region Protected Methods (3)
        protected override void PreProcess(IImagingImage image, RegionOfInterest roi)
        {
            base.PreProcess(image, roi);

            this._sqrRank = this.Rank * this.Rank;
        }

        protected override int ComputePixel(int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLocaleData)
        {
            int min;
            int max;

            // Tracking min and max together with else-if loses nothing: min never exceeds max, so
            // a value below min cannot also be above max.
            min = max = p11;
            if (p12 < min)
                min = p12;
            else if (p12 > max)
                max = p12;

            if (p13 < min)
                min = p13;
            else if (p13 > max)
                max = p13;

            if (p21 < min)
                min = p21;
            else if (p21 > max)
                max = p21;

            if (p22 < min)
                min = p22;
            else if (p22 > max)
                max = p22;

            if (p23 < min)
                min = p23;
            else if (p23 > max)
                max = p23;

            if (p31 < min)
                min = p31;
            else if (p31 > max)
                max = p31;

            if (p32 < min)
                min = p32;
            else if (p32 > max)
                max = p32;

            if (p33 < min)
                min = p33;
            else if (p33 > max)
                max = p33;

            // Integer division truncates: min 10 and max 25 give 35 / 2 = 17.
            return (max + min) / 2;
        }

        protected override int ComputePixel(int[] data, object threadLocalData)
        {
            int min = data[0];
            int max = min;

            // Same rule as the unrolled path. A flat window returns its own value, and the first
            // pass compares data[0] with itself.
            for (int i = 0; i < this._sqrRank; i++)
            {
                if (data[i] < min)
                    min = data[i];
                else if (data[i] > max)
                    max = data[i];
            }

            return (max + min) / 2;
        }
        #endregion
    }
}
