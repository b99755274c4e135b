/*
 * Measures edge strength with four 3-by-3 directional difference masks: horizontal, vertical and
 * both diagonals. It returns the largest absolute response. Rank is fixed at 3, so only the
 * nine-argument ComputePixel is overridden.
 */
namespace Obroria.Imaging.Operators
{
    public class KirschOperator : ImagingImageFilter
    {
        #region Public Properties
        public override int Rank
        {
            get { return 3; }
        }
        #endregion

        #region Protected Methods (1)
        protected override int ComputePixel(int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLocalData)
        {
            // Example: a left column of 0 and a right column of 100 give d1 = 100 + 200 + 100 =
            // 400.
            int d1 = -p11 + p13 - 2 * p21 + 2 * p23 - p31 + p33;
            int d2 = -2 * p11 - p12 - p21 + p32 + p23 + 2 * p33;
            int d3 = -p11 - 2 * p12 - p13 + p31 + 2 * p32 + p33;
            int d4 = -p12 - 2 * p13 + p21 - p23 + 2 * p31 + p32;

            if (d1 < 0)
                d1 *= -1;
            if (d2 < 0)
                d2 *= -1;
            if (d3 < 0)
                d3 *= -1;
            if (d4 < 0)
                d4 *= -1;

            int max = d1;
            if (d2 > max)
                max = d2;
            if (d3 > max)
                max = d3;
            if (d4 > max)
                max = d4;

            return max;
        }
        #endregion
    }
}
