using System;

namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// Base class for ranked filters
    /// </summary>
    public abstract class RankFilterBase : ImagingImageFilter
    {
        /// <summary>
        /// Stays 0 until SetRank succeeds.
        /// </summary>
        private int _rank;

        /// <summary>
        /// Filter's rank.
        /// </summary>
        /// 
        public override int Rank
        {
            get { return _rank; }
        }

        /// <summary>
        /// Virtual method for setting rank
        /// </summary>
        /// 
        /// <param name="rank">Rank size</param>
        /// 
        /// <remarks>
        /// <para>Matrix's rank is popped up to be always odd to have center.</para>
        /// </remarks>
        /// 
        /// <exception cref="ArgumentException">Invalid rank size - must be 3 and above and odd.</exception>
        /// 
        protected void SetRank( int rank )
        {
            // Ranks below 3 are rejected, so the 3x3 path is the smallest kernel used.
            if ( rank < 3 )
                throw new ArgumentException( );
            // Even ranks have no centre pixel and are rejected rather than rounded up.
            if ( rank % 2 == 0 )
                throw new ArgumentException( );

            // The notification fires only on an actual change, so setting the same rank again does
            // nothing.
            if ( _rank != rank )
            {
                _rank = rank;
                // Called after the field is updated, so an override already sees the new rank.
                OnRankChanged( );
            }
        }

        /// <summary>
        /// Event notification method when rank changed.
        /// </summary>
        /// <remarks>
        /// <para>The method is called on "rank" changes to allow internal processing if needed.</para></remarks>
        protected virtual void OnRankChanged( )
        {

        }
    }
}
