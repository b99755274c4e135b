/*
 * Roberts cross gradient: the sum of the absolute diagonal differences across the lower-right
 * 2-by-2 block of the 3-by-3 window, formed by p22, p23, p32 and p33.
 */
namespace Obroria.Imaging.Operators
{
    public class RobertsOperator : ImagingImageFilter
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
            // Example: p22 = 100, p33 = 40, with p23 equal to p32, gives 60.
            int v1 = p22 - p33;
            int v2 = p23 - p32;

            if (v1 < 0)
                v1 *= -1;
            if (v2 < 0)
                v2 *= -1;

            return v1 + v2;
        }
        #endregion
    }
}
