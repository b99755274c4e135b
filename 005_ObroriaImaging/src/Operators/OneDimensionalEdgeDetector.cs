/*
 * Edge response from one 3-by-3 kernel: the absolute value of the weighted sum, divided by Scale,
 * so edges of either sign count equally.
 */
namespace Obroria.Imaging.Operators
{
    public class OneDimensionalEdgeDetector : EdgeDetector
    {
        /// <summary>
        /// Divisor for the result. The default and one-argument constructors set it to 1.
        /// </summary>
        private int _scale;

        #region Public Constructors
        public OneDimensionalEdgeDetector()
        {
            this._scale = 1;
        }

        public OneDimensionalEdgeDetector(int[,] kernel)
            : this(kernel, 1)
        {
        }

        public OneDimensionalEdgeDetector(int[,] kernel, int scale)
            : base(kernel)
        {
            this._scale = scale;
        }
        #endregion

        #region Public Properties
        public int Scale
        {
            get { return this._scale; }
            set { this._scale = value; }
        }
        #endregion

        #region Protected Methods (1)
        protected override int ComputePixel(int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLocalData)
        {
            int sum = this._k11 * p11 + this._k12 * p12 + this._k13 * p13 +
                             this._k21 * p21 + this._k22 * p22 + this._k23 * p23 +
                             this._k31 * p31 + this._k32 * p32 + this._k33 * p33;
            if (sum < 0)
                sum *= -1;

            // Integer division applies: a sum of -300 becomes 300, and 300 / 2 = 150 with scale 2.
            return sum / this._scale;
        }
        #endregion
    }
}
