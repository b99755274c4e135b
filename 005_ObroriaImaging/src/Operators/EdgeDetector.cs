/*
 * A base for 3x3 edge filters: the constructor copies the kernel into nine protected fields, which
 * derived filters read. The parameterless constructor uses the Sobel kernel, and Rank is fixed at
 * 3.
 */
namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// Base of the edge detectors working with a 3x3 kernel; the default kernel is Sobel's.
    /// _kRC holds kernel[R - 1, C - 1].
    /// </summary>
    public abstract class EdgeDetector : ImagingImageFilter
    {
        /// <summary>
        /// Left column negative, right column positive, middle row weighted 2, so a dark-to-bright
        /// step from left to right gives a positive sum.
        /// </summary>
        public static readonly int[,] SobelKernel = new int[,] {{-1, 0, 1},
                                                                {-2, 0, 2},
                                                                {-1, 0, 1}};

        protected int _k11, _k12, _k13;
        protected int _k21, _k22, _k23;
        protected int _k31, _k32, _k33;

        protected EdgeDetector()
            : this(SobelKernel)
        {
        }

        protected EdgeDetector(int[,] kernel)
        {
            if (kernel == null)
                throw new System.ArgumentNullException("kernel");
            // Any other shape is rejected before a field is set, e.g. a 5x5 array throws
            // ArgumentException.
            if (kernel.GetLength(0) != 3 || kernel.GetLength(1) != 3)
                throw new System.ArgumentException();

            _k11 = kernel[0, 0];
            _k12 = kernel[0, 1];
            _k13 = kernel[0, 2];
            _k21 = kernel[1, 0];
            _k22 = kernel[1, 1];
            _k23 = kernel[1, 2];
            _k31 = kernel[2, 0];
            _k32 = kernel[2, 1];
            _k33 = kernel[2, 2];
        }

        public override int Rank
        {
            get { return 3; }
        }
    }
}
