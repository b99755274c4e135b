/*
 * Blurs with a Gaussian kernel that GaussianDistribution builds from Sigma and Rank. CreateFilter
 * rebuilds the kernel from the current Sigma and Rank when OnRankChanged runs and when Sigma is
 * set to a new value.
 */
namespace Obroria.Imaging.Operators
{
    public class GaussianFilter : ConvolutionRankFilterBase
    {
        /// <summary>
        /// Spread used until Sigma is set.
        /// </summary>
        private float _sigma = 1.4f;

        #region Public Constructors
        public GaussianFilter()
            : this(3)
        {
        }

        public GaussianFilter(int rank)
        {
            this.Rank = rank;
        }
        #endregion

        #region Public Properties
        public int Rank
        {
            get { return base.Rank; }
            set { SetRank(value); }
        }

        public float Sigma
        {
            get { return this._sigma; }
            set
            {
                // Setting Sigma to its current value skips the rebuild.
                if (this._sigma != value)
                {
                    this._sigma = value;
                    CreateFilter();
                }
            }
        }
        #endregion

        #region Protected Methods (1)
        protected override void OnRankChanged()
        {
            CreateFilter();
        }
        #endregion

        #region Private Methods (1)
        private void CreateFilter()
        {
            // create distribution
            GaussianDistribution distribution = new GaussianDistribution(this._sigma);
            // set kernel
            this.Kernel = distribution.GetDiscretDistribution2D(this.Rank);
        }
        #endregion
    }
}
