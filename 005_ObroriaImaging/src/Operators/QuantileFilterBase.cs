using System;

namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// Base class for quantile filter.
    /// </summary>
    public abstract class QuantileFilterBase : RankFilterBase2
    {
        /// <summary>
        /// Cached window size, refreshed in PreProcess before any worker runs.
        /// </summary>
        private int _sqrRank;
        /// <summary>
        /// Index into the sorted window; it must lie in 0 to Rank*Rank - 1, and nothing here checks
        /// that.
        /// </summary>
        private int _pIndex;

        #region Constructors

        /// <summary>
        /// Construct QuantileFilterBase instance.
        /// </summary>
        ///
        /// <remarks>
        /// Construct instance of QuantileFilterBase class with default rank = 3x3.
        /// </remarks>
        ///
        protected QuantileFilterBase() : this( 3 ) { }

        /// <summary>
        /// Construct QuantileFilterBase instance.
        /// </summary>
        ///
        /// <param name="rank">Filter's rank (size of structuring element's side).</param>
        ///
        /// <remarks>
        /// <para>The class constructor intializes <see cref="RankFilterBase2.Rank"/> and <see cref="PIndexInternal"/> properties.</para>
        /// </remarks>
        ///
        /// <exception cref="ArgumentException">Invalid rank value.</exception>
        ///
        protected QuantileFilterBase( int rank ) : this( rank, rank * rank / 2 ) { }

        /// <summary>
        /// Construct QuantileFilterBase instance.
        /// </summary>
        ///
        /// <param name="rank">Filter's rank (size of structuring element's side).</param>
        /// <param name="pIndex">Position of quantile between 0 and <b>rank</b> * <b>rank</b>.</param>
        ///
        /// <remarks>
        /// <para>The class constructor intializes <see cref="RankFilterBase2.Rank"/> and <see cref="PIndexInternal"/> properties.</para>
        /// </remarks>
        ///
        /// <exception cref="ArgumentException">Invalid rank value.</exception>
        ///
        protected QuantileFilterBase( int rank, int pIndex )
        {
            // The constructor calls SetRank directly, bypassing the RankMax check of the Rank
            // setter.
            this.SetRank( rank );

            // pIndex is not recalculated when the rank changes later, so it may not match a new
            // window size.
            this._pIndex = pIndex;
        }

        #endregion

        /// <summary>
        /// Value of position of quantile between 0 and <b>rank x rank</b>.
        /// </summary>
        /// 
        /// <remarks>
        /// <para>The property allows to specify which pixel on ordered pixels list to select as result -
        /// 0 corresponds to the pixel with minimum value on the list and <b>Rank x Rank - 1</b> -
        /// to the pixel with maximum value on the list. When the property equals to
        /// <b>(Rank * Rank) / 2</b> the filter is median filter (50% quantile).</para>
        /// </remarks>
        ///
        protected int PIndexInternal
        {
            get { return this._pIndex; }
            set { this._pIndex = value; }
        }

        /// <summary>
        /// Pre-process the image if needed. The default implementation is to do nothing.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="roi">The region of interest to consider when processing.</param>
        protected override void PreProcess( IImagingImage image, RegionOfInterest roi )
        {
            // Runs on the calling thread before any band is queued, so workers read a settled
            // _sqrRank.
            base.PreProcess( image, roi );

            // Example: rank 5 gives a 25-element window.
            _sqrRank = Rank * Rank;
        }

        /// <summary>
        /// Allocates a separate sort buffer per band, so concurrent workers never share scratch
        /// space.
        /// </summary>
        protected override object PreProcessFilter( IImagingImage image, RegionOfInterest roi, IImagingImage destinationImage, int yStart, int yHeight )
        {
            // The size comes from _sqrRank, which PreProcess sets earlier in the same Apply call.
            return new int[_sqrRank];
        }

        protected override int ComputePixel( int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLocalData )
        {
            // The thread-local buffer has at least 9 entries, because rank 3 is the minimum.
            int[] d = (int[]) threadLocalData; // cast the thread-local array to the correct type

            // The pixels are copied in so that sorting leaves the caller's values untouched.
            d[0] = p11; d[1] = p12; d[2] = p13;
            d[3] = p21; d[4] = p22; d[5] = p23;
            d[6] = p31; d[7] = p32; d[8] = p33;

            // sort pixels by their values
            for ( int i = 0; i < 9; i++ )
            {
                for ( int j = i; j < 9; j++ )
                {
                    // Selection-style exchange sort: after pass i, d[i] holds the i-th smallest
                    // value.
                    if ( d[j] < d[i] )
                    {
                        int t = d[i];
                        d[i] = d[j];
                        d[j] = t;
                    }
                }
            }

            // Example: the median uses pIndex 4 of 9.
            return d[_pIndex];
        }

        protected override int ComputePixel( int[] data, object threadLocalData )
        {
            // The window is copied so the sort does not disturb the ring buffer the caller keeps
            // reusing.
            int[] d = (int[]) threadLocalData; // cast the thread-local array to the correct type

            // Only the first _sqrRank entries are copied; the buffer has exactly that length.
            for ( int i = 0; i < _sqrRank; i++ )
                d[i] = data[i];

            // Sorts the whole buffer, which holds exactly the window.
            Array.Sort( d ); // quick sort pixels by their values

            // Example: rank 5 with the default pIndex 12 selects the median of 25.
            return d[_pIndex];
        }
    }
}
