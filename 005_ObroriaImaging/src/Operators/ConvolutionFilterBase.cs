using System;
using System.Windows.Forms;
using System.Threading;

namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// The class implements base functionality for convolution filters.
    /// </summary>
    /// 
    /// <remarks><para>The class implements base functionality for filters
    /// which work on a square n x n pixels kernel. <see cref="PreProcess"/>
    /// is called before main processing and calculates common parameters.
    /// <see cref="ComputePixel(int, int, int, int, int, int, int, int, int, object)"/>
    /// is called for each pixel of source image when the kernel is 3x3, otherwise
    /// <see cref="ComputePixel(int[], object)"/> is used, depending on the filter's
    /// <see cref="Rank"/> value.</para>
    /// </remarks>
    public abstract class ConvolutionFilterBase : ImagingImageFilter
    {
        // convolution kernel
        private int[,] _kernel;
        // offset value
        private int _offset;

        // auto scale value or not
        private bool _autoScale = false;
        // fixed scale value
        private int _fixedScale = 1;

        // optimized version of 3x3 convolution
        private int _scale;
        private int _k11, _k12, _k13;
        private int _k21, _k22, _k23;
        private int _k31, _k32, _k33;

        // optimized version of non-3x3 convolution
        private int[] _speedKernel;
        private int _rank;
        private int _sqrRank;

        // maximum pixel value
        private int _max;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvolutionFilterBase"/> class.
        /// </summary>
        /// <remarks>Initializes filter in auto scale mode.</remarks>
        /// 
        protected ConvolutionFilterBase()
        {
            // No kernel is set here. A derived class must assign Kernel before Scale is read or
            // processing starts, because GetScale rejects a null kernel.
            this.AutoScale = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvolutionFilterBase"/> class.
        /// </summary>
        /// <param name="kernel">The kernel.</param>
        /// <remarks>
        /// <para>Works in auto scale mode.</para>
        /// </remarks>
        protected ConvolutionFilterBase( int[,] kernel )
        {
            ValidateKernel( kernel );

            this.Kernel = kernel;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConvolutionFilterBase"/> class.
        /// </summary>
        /// <param name="kernel">The kernel.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="offset">The offset.</param>
        protected ConvolutionFilterBase( int[,] kernel, int scale, int offset )
        {
            ValidateKernel( kernel );

            // Zero is rejected here, and the Scale setter also rejects negative values.
            if ( scale == 0 )
                throw new System.ArgumentException( );

            this.Scale = scale;
            this.Kernel = kernel;
            // The Kernel setter turns auto scaling back on, so auto scaling has to be cleared
            // here, after the kernel is assigned.
            this.AutoScale = false;
            this.Offset = offset;
        }

        /// <summary>
        /// Size of kernel (3 for 3x3 and 5 for 5x5 kernel).
        /// </summary>
        public override int Rank
        {
            get
            {
                return _rank;
            }
        }

        /// <summary>
        /// Convolution kernel, a square matrix[n,n].
        /// </summary>
        public int[,] Kernel
        {
            get
            {
                return _kernel;
            }
            protected set
            {
                ValidateKernel( value );

                // Only a different array instance counts as a change. Edits inside the same array
                // keep the scale mode and are picked up at the next PreProcess, which copies the
                // weights again.
                if ( _kernel != value ) 
                {
                    _kernel = value;
                    _rank = _kernel.GetLength( 0 );
                    // Any new kernel array switches back to auto scale, so a fixed scale has to be
                    // set again after it.
                    this.AutoScale = true;
                }   
            }
        }

        /// <summary>
        /// Filter's scale value.
        /// </summary>
        /// <remarks>Resulting sum of convolution is divided by this value. Setting this
        /// value turns off auto scaling.</remarks>
        /// 
        public int Scale
        {
            get
            {
                // In auto mode the scale is recomputed from the current kernel on every read.
                return ( AutoScale ) ? GetScale( _kernel ) : _fixedScale;
            }
            protected set
            {
                if ( value <= 0 )
                    throw new System.ArgumentException( );

                if ( _fixedScale != value )
                {
                    _fixedScale = value;
                }
                _autoScale = false;
            }
        }

        /// <summary>
        /// Auto scale flag.
        /// </summary>
        /// <remarks>If this flag is specified, then filter automatically detects scale value
        /// based on kernel values (sums all values and uses sum as scale value). However if
        /// sum of kernel values is equal to 0, then no scale is used (scale value is set to 1).</remarks>
        /// 
        public bool AutoScale
        {
            get
            {
                return _autoScale;
            }
            set
            {
                _autoScale = value;
            }
        }

        /// <summary>
        /// Filter's offset value.
        /// </summary>
        /// <remarks>Adds specified offset to result of convolution.</remarks>
        /// 
        public int Offset
        {
            get
            {
                return _offset;
            }
            protected set
            {
                _offset = value;
            }
        }

        /// <summary>
        /// Pre process initialization.
        /// </summary>
        /// <param name="image">Source image.</param>
        /// <param name="roi">Image rectangle for processing by filter.</param>
        protected override void PreProcess( IImagingImage image, RegionOfInterest roi )
        {
            // do initialization in base`s class PreProcess
            base.PreProcess( image, roi );

            // This is the number of weights and pixels in the neighbourhood, for example 25 for a
            // 5x5 kernel.
            _sqrRank = Rank * Rank;
            // The source image must implement IGrayscaleImage, otherwise the cast throws
            // InvalidCastException.
            _max = ( (IGrayscaleImage)image ).MaxValue;
            AssignFilterSpeedFields();
        }

        private void AssignFilterSpeedFields()
        {
            _rank = Rank;

            if ( _rank == 3 )
            {
                _k11 = _kernel[0, 0];
                _k12 = _kernel[0, 1];
                _k13 = _kernel[0, 2];
                _k21 = _kernel[1, 0];
                _k22 = _kernel[1, 1];
                _k23 = _kernel[1, 2];
                _k31 = _kernel[2, 0];
                _k32 = _kernel[2, 1];
                _k33 = _kernel[2, 2];
            }
            else
            {
                // The kernel is flattened row by row, so element i holds kernel[i / rank, i %
                // rank], the same layout as the data passed to ComputePixel(int[], object).
                _speedKernel = new int[_rank * _rank];
                int index = 0;

                for ( int i = 0; i < _rank; i++ )
                {
                    for ( int j = 0; j < _rank; j++ )
                        _speedKernel[index++] = _kernel[i, j];
                }
            }

            // The scale is read once per pass, so in auto mode the kernel is summed here rather
            // than for every pixel.
            _scale = this.Scale;
        }

        /// <summary>
        /// Convolution filter.
        /// </summary>
        /// <param name="p11">Source pixel 1-1.</param>
        /// <param name="p12">Source pixel 1-2.</param>
        /// <param name="p13">Source pixel 1-3.</param>
        /// <param name="p21">Source pixel 2-1.</param>
        /// <param name="p22">Source pixel 2-2.</param>
        /// <param name="p23">Source pixel 2-3.</param>
        /// <param name="p31">Source pixel 3-1.</param>
        /// <param name="p32">Source pixel 3-2.</param>
        /// <param name="p33">Source pixel 3-3.</param>
        /// <param name="threadLocalData">Thread local storage object.</param>
        /// <returns>Result of 3x3 kernel convolution for specified pixel.</returns>
        protected override int ComputePixel( int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLocalData )
        {
            // Integer division truncates toward zero before the offset is added. With all nine
            // weights 1 and auto scale 9, nine pixels of 100 give 900 / 9 = 100.
            int v = ( _k11 * p11 + _k12 * p12 + _k13 * p13 +
            _k21 * p21 + _k22 * p22 + _k23 * p23 +
            _k31 * p31 + _k32 * p32 + _k33 * p33 ) / _scale + _offset;

            // The result is clamped to the range 0 to _max, the source image's maximum grey value.
            if ( v > _max )
                return _max;
            else if ( v < 0 )
                return 0;

            return v;
        }

        /// <summary>
        /// Convolution filter.
        /// </summary>
        /// <param name="data">Source pixels where i-th element representing (i / rank, i % rank) pixel.</param>
        /// <param name="threadLocalData">Thread local storage object.</param>
        /// <returns>Result of nxn kernel convolution for specified pixel.</returns>
        /// <remarks>This method is used for filters greater than 3x3 kernel.</remarks>
        protected override int ComputePixel( int[] data, object threadLocalData )
        {
            int v = 0;

            // compute convolution sum
            for ( int i = 0; i < _sqrRank; i++ )
                v += _speedKernel[i] * data[i];

            // This uses the same truncating division, offset and clamp as the 3x3 version.
            v = v / _scale + _offset;

            if ( v > _max )
                return _max;
            else if ( v < 0 )
                return 0;

            return v;
        }

        /// <summary>
        /// Validate kernel specified for convolution filter.
        /// </summary>
        /// <param name="kernel">Convolution kernel to validate.</param>
        /// <exception cref="ArgumentNullException">
        /// The exception is thrown when no convolution kernel is passed.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The exception is thrown when wrong convolution kernel is passed.
        /// It shall be a square with odd side size ( 3x3, 5x5, ... ).
        /// </exception>
        /// 
        protected static void ValidateKernel( int[,] kernel )
        {
            // check kernel
            if ( kernel == null )
                throw new System.ArgumentNullException( "kernel" );
            if ( kernel.GetLength( 0 ) != kernel.GetLength( 1 ) )
                throw new System.ArgumentException( );
            if ( kernel.GetLength( 0 ) < 3 )
                throw new System.ArgumentException( );
            // An odd side gives the kernel a centre pixel, so 4x4 is rejected while 3x3 and 5x5
            // are accepted.
            if ( kernel.GetLength( 0 ) % 2 != 1 )
                throw new System.ArgumentException( );
        }

        /// <summary>
        /// Calculate scale value for specified kernel.
        /// </summary>
        /// <param name="kernel">Kernel, for which it is required to calculate scale value.</param>
        /// <returns>Returns kernel's scale value.</returns>
        /// <remarks>The method sums all kernel values. If sum is equal to 0, it returns 1.</remarks>
        /// 
        public static int GetScale( int[,] kernel )
        {
            ValidateKernel( kernel );

            int sum = 0;

            for ( int j = 0; j < kernel.GetLength( 1 ); j++ )
            {	// columns
                for ( int i = 0; i < kernel.GetLength( 0 ); i++ )
                    sum += kernel[i, j];
            }
            // A kernel whose weights sum to 0, such as one built from -1 and 1 pairs, is divided
            // by 1 so the division never sees zero.
            if ( sum == 0 ) sum = 1;
            return sum;
        }
    }
}
