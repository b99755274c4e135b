/*
 * Makes the kernel, scale and offset of ConvolutionFilterBase public and settable. The
 * constructors default the offset to 0, and when no scale is given they take it from
 * ConvolutionFilterBase.GetScale(kernel).
 */
namespace Obroria.Imaging.Operators
{
    public class ConvolutionFilter : ConvolutionFilterBase
    {
        #region Public Constructors
        /// <summary>
        /// The weights sum to 0, so over a flat area of any brightness the weighted sum is 0.
        /// </summary>
        public static readonly int[,] LaplacianKernel = new int[,] {{0, 1, 0},
                                                                    {1, -4, 1},
                                                                    {0, 1, 0}};

        public ConvolutionFilter(int[,] kernel)
            : this(kernel, ConvolutionFilterBase.GetScale(kernel), 0)
        {
        }

        public ConvolutionFilter(int[,] kernel, int scale)
            : this(kernel, scale, 0)
        {
        }

        public ConvolutionFilter(int[,] kernel, int scale, int offset)
            : base(kernel, scale, offset)
        {
        }
        #endregion

        #region Public Properties
        public int[,] Kernel
        {
            get { return base.Kernel; }
            set { base.Kernel = value; }
        }

        public int Scale
        {
            get { return base.Scale; }
            set { base.Scale = value; }
        }

        public int Offset
        {
            get { return base.Offset; }
            set { base.Offset = value; }
        }
        #endregion
    }
}
