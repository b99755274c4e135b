/*
 * Replaces each pixel of a grayscale image with the geometric mean of its rank-by-rank
 * neighbourhood, clamped to the image maximum. ProcessFilter walks each row with a sliding window.
 * The window at the row's first column is filled in full. At each later column every window row
 * shifts one place left and takes one new sample at srcX + center. Each sample is stored already
 * raised to the power 1/(rank*rank), so GetProduct only has to multiply them.
 */
using System.Diagnostics;

namespace Obroria.Imaging.Operators
{
    public class GeometricMeanFilter : RankFilterBase2
    {
        #region Public Constructors
        public GeometricMeanFilter()
            : this(3)
        {
        }

        public GeometricMeanFilter(int rank)
        {
            this.Rank = rank;
        }
        #endregion

        #region Protected Methods (1)
        protected override void ProcessFilter(
            IImagingImage image, int left, int top, int width, int height,
            IImagingImage filteredImage, int destLeft, int destTop, object threadLocalData)
        {
            // The assert is checked only in debug builds, but the casts below fail at run time for
            // any image type that is not IGrayscaleImage.
            Debug.Assert(image is IGrayscaleImage);

            IGrayscaleImage source = (IGrayscaleImage)image;
            IGrayscaleImage destination = (IGrayscaleImage)filteredImage;

            int srcRight = left + width;
            int srcBottom = top + height;

            int srcStartX = left + 1;

            int rank = this.Rank;
            int center = rank / 2;
            int sqrRank = rank * rank;
            // The product of each value raised to 1/n equals the n-th root of the full product, so
            // the running product stays near pixel range. For rank 3, nine samples of 16 each
            // become 16^(1/9), and their product is about 16.
            double sqrRankInverce = 1.0 / sqrRank;

            int maxValue = source.MaxValue;

            // pixel values
            float[] values = new float[sqrRank];

            // for each source pixel in rows
            for (int srcY = top, dstY = destTop; srcY < srcBottom; srcY++, dstY++)
            {
                // Reads reach center pixels beyond the region on every side. For rank 3 the first
                // window covers columns left - 1 to left + 1.
                int index = 0;

                // for each matrix row
                for (int matrixY = -center; matrixY <= center; matrixY++)
                {
                    // for each matrix column
                    for (int matrixX = -center; matrixX <= center; matrixX++)
                        values[index++] = (float)System.Math.Pow(source.GetPixel(left + matrixX, srcY + matrixY), sqrRankInverce);
                }

                // compute first pixel
                destination.SetPixel(destLeft, dstY, (int)GetProduct(sqrRank, maxValue, values));

                // for all other pixels
                for (int srcX = srcStartX, dstX = destLeft; srcX < srcRight; srcX++, dstX++)
                {
                    // The window array is row-major, so in each window row the first rank - 1
                    // entries move down one slot and the last slot takes the new column. dstX
                    // starts at destLeft while srcX starts one column to the right, so writing to
                    // dstX + 1 keeps destination column destLeft + (srcX - left).
                    index = 0;

                    // for each matrix row
                    for (int matrixY = -center; matrixY <= center; matrixY++)
                    {
                        // for each matrix column
                        for (int matrixX = -center; matrixX < center; matrixX++)
                        {
                            values[index] = values[index + 1];
                            index++;
                        }

                        values[index++] = (float)System.Math.Pow(source.GetPixel(srcX + center, srcY + matrixY), sqrRankInverce);
                    }

                    // compute pixel
                    destination.SetPixel(dstX + 1, dstY, (int)GetProduct(sqrRank, maxValue, values));
                }
            }
        }
        #endregion

        #region Private Methods (1)
        private static float GetProduct(int sqrRank, int maxValue, float[] values)
        {
            // A single zero sample makes the product 0. Values above maxValue are clamped, and the
            // caller's (int) cast drops any fraction.
            float product = 1.0f;

            // calc product
            for (int i = 0; i < sqrRank; i++)
                product *=values[i];

            // check for maximum
            if (product > maxValue)
                product = maxValue;

            return product;
        }
        #endregion
    }
}
