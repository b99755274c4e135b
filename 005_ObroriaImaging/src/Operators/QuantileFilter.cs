/*
 * Quantile filter whose PIndex selects which sorted position each window returns. The default of
 * rank 3 and index 4 picks the middle of nine values.
 */
namespace Obroria.Imaging.Operators
{
    public class QuantileFilter : QuantileFilterBase
    {
        #region Public Constructors
        public QuantileFilter() : this(3, 4)
        {
        }

        public QuantileFilter(int rank, int pIndex)
        {
            this.SetRank(rank);
            this.PIndex = pIndex;
        }
        #endregion

        #region Public Properties
        public int PIndex
        {
            get
            { return base.PIndexInternal; }
            set
            {
                // This setter rejects only negative values and checks no upper bound against rank
                // squared.
                if (value < 0)
                    throw new System.ArgumentException("P");
                base.PIndexInternal = value;
            }
        }
        #endregion
    }
}
