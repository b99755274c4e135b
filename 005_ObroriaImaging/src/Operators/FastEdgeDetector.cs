/*
 * Approximates gradient magnitude by applying the inherited 3-by-3 kernel twice per pixel, once as
 * given and once transposed, then adding the absolute values of the two sums.
 */
namespace Obroria.Imaging.Operators
{
    public class FastEdgeDetector : EdgeDetector
    {
        #region Public Constructors
        public FastEdgeDetector()
        {
        }

        public FastEdgeDetector(int[,] kernel)
            : base(kernel)
        {
        }
        #endregion

        #region Protected Methods (1)
        protected override int ComputePixel(int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLocalData)
        {
            int vr = this._k11 * p11 + this._k12 * p12 + this._k13 * p13 +
                            this._k21 * p21 + this._k22 * p22 + this._k23 * p23 +
                            this._k31 * p31 + this._k32 * p32 + this._k33 * p33;

            // The same weights are read in transposed order (k21 multiplies p12, k12 multiplies
            // p21), so a kernel that responds to one edge direction here also responds to the
            // perpendicular one.
            int vc = this._k11 * p11 + this._k21 * p12 + this._k31 * p13 +
                            this._k12 * p21 + this._k22 * p22 + this._k32 * p23 +
                            this._k13 * p31 + this._k23 * p32 + this._k33 * p33;

            if (vr < 0)
                vr *= -1;
            if (vc < 0)
                vc *= -1;

            return vr + vc;
        }
        #endregion
    }
}
