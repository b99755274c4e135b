/*
 * Keeps only negative kernel responses: the weighted sum is negated and clamped at 0. A sum of
 * -120 yields 120, and any positive sum yields 0.
 */
namespace Obroria.Imaging.Operators
{
    public class OneDimensionalNegativeEdgeDetector : EdgeDetector
    {
        #region Public Constructors
        public OneDimensionalNegativeEdgeDetector()
        {
        }

        public OneDimensionalNegativeEdgeDetector(int[,] kernel)
            : base(kernel)
        {
        }
        #endregion

        #region Protected Methods (1)
        protected override int ComputePixel(int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLocalData)
        {
            int sum = -(this._k11 * p11 + this._k12 * p12 + this._k13 * p13 +
                                this._k21 * p21 + this._k22 * p22 + this._k23 * p23 +
                                this._k31 * p31 + this._k32 * p32 + this._k33 * p33);

            if (sum < 0)
                sum = 0;
            return sum;
        }
        #endregion
    }
}
