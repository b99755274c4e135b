using System;

namespace Obroria.Imaging.Operators
{
    /// <summary>
    /// Exposes the members of the the base class for ranked filters using rank values one and above.
    /// </summary>
    public abstract class RankFilterBase2 : RankFilterBase
    {
        /// <summary>
        /// Max number of rows or columns in filter's kernel.
        /// </summary>
        /// <remarks>
        /// The property specifies the maximum number of filter's kernel rows and columns.
        /// </remarks>
        public virtual int RankMax
        {
            // The upper limit checked by the Rank setter; subclasses may override it.
            get { return 21; }
        }

        /// <summary>
        /// Filter's rank.
        /// </summary>
        /// 
        /// <exception cref="System.ArgumentException">Invalid matrix rank.&gt;p&gt;Maximum number of rows and columns
        /// allowed in filter's kernel is specified by <see cref="RankMax"/> property.</exception>
        /// <exception cref="ArgumentException">Invalid rank size - must be 3 and above and odd.</exception>
        /// 
        public new int Rank
        {
            // Hides rather than overrides the base property; code holding the base type sees only
            // the getter.
            get { return base.Rank; }
            set
            {
                // Checked before SetRank, so a value above the limit leaves the current rank
                // unchanged.
                if ( value > RankMax )
                    throw new ArgumentException( );

                // Validates oddness and the minimum of 3 after the maximum check.
                SetRank( value );
            }
        }
    }
}
