/*
 * Estimates edge direction per pixel as the angle Atan2(vc, vr) between two kernel responses,
 * returned in whole radians.
 */
using System;

namespace Obroria.Imaging.Operators
{
    public class SobelOrientation : EdgeDetector
    {
        #region Public Constructors
        public SobelOrientation() : this(SobelKernel) { }

        public SobelOrientation(int[,] kernel)
            : base(kernel) { }
        #endregion

        #region Protected Methods (1)
        protected override int ComputePixel(int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLocalData)
        {
            // The middle-column weights k12, k22 and k32 are left out of this sum. vc below takes
            // the transposed weights and leaves out the middle row.
            int vr = this._k11 * p11 + this._k13 * p13 +
                             this._k21 * p21 + this._k23 * p23 +
                             this._k31 * p31 + this._k33 * p33;

            int vc = this._k11 * p11 + this._k21 * p12 + this._k31 * p13 +
                              this._k13 * p31 + this._k23 * p32 + this._k33 * p33;

            // Math.Atan2 returns radians from -π to π, and the int cast truncates toward zero, so
            // only -3 to 3 can result. For vc = 1 and vr = -1 the angle 2.356 becomes 2.
            return (int)Math.Atan2(vc, vr);

        }
        #endregion
    }
}
