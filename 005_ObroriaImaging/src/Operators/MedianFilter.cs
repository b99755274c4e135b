/*
 * Quantile filter that takes the middle sorted value: for rank 3 the index is 9 / 2 = 4.
 */
namespace Obroria.Imaging.Operators
{
    public class MedianFilter : QuantileFilterBase
    {
        #region Public Constructors
        public MedianFilter() : this(3) { }

        public MedianFilter(int rank) : base(rank, rank * rank / 2) { }

        #endregion
    }
}
