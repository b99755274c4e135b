using System;

namespace Obroria.Imaging
{
    /// <summary>
    /// A Gaussian (normal) distribution around 0 with the given standard deviation.
    /// </summary>
    public class GaussianDistribution
    {
        private readonly float _sigma;

        public GaussianDistribution(float sigma)
        {
            _sigma = sigma;
        }

        /// <summary>
        /// Gets a rank x rank integer kernel of the 2D distribution: each weight is
        /// exp(-(x*x + y*y) / (2*sigma*sigma)) divided by the corner weight and rounded, so the
        /// corners are 1.
        /// </summary>
        public int[,] GetDiscretDistribution2D(int rank)
        {
            int r = rank / 2;
            double twoSigmaSquare = 2.0 * _sigma * _sigma;
            double corner = Math.Exp(-(2.0 * r * r) / twoSigmaSquare);
            int[,] kernel = new int[rank, rank];

            for (int y = -r; y <= r; y++)
            {
                for (int x = -r; x <= r; x++)
                    kernel[y + r, x + r] = (int)Math.Round(Math.Exp(-(x * x + y * y) / twoSigmaSquare) / corner);
            }
            return kernel;
        }
    }
}
