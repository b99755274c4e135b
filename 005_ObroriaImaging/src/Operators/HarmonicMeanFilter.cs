/*
 * Replaces each pixel of a grayscale image with the harmonic mean of its rank-by-rank
 * neighbourhood: the window size divided by the sum of reciprocals, clamped to the image maximum.
 * ProcessFilter starts each row with a full window at the row's first column. At each later column
 * every window row shifts left by one and reads one new sample at srcX + center.
 * SetHarmonicMeanPixel turns each finished window into the destination value.
 */
using System.Diagnostics;

namespace Obroria.Imaging.Operators
{
    public class HarmonicMeanFilter : RankFilterBase2
    {
        #region Public Constructors
        public HarmonicMeanFilter()
            : this(3)
        {
        }

        public HarmonicMeanFilter(int rank)
        {
            this.Rank = rank;
        }
        #endregion

        #region Protected Methods (1)
        protected override void ProcessFilter(
            IImagingImage image, int left, int top, int width, int height,
            IImagingImage filteredImage, int destLeft, int destTop, object threadLocalData)
        {
            // The assert is checked only in debug builds; the casts below fail at run time for
            // image types that are not IGrayscaleImage.
            Debug.Assert(image is IGrayscaleImage);

            IGrayscaleImage source = (IGrayscaleImage)image;
            IGrayscaleImage destination = (IGrayscaleImage)filteredImage;

            int srcRight = left + width;
            int srcBottom = top + height;

            int srcStartX = left + 1;

            int rank = this.Rank;
            int center = rank / 2;
            int sqrRank = rank * rank;

            int maxValue = source.MaxValue;

            // pixel values
            int[] values = new int[sqrRank];

            // for each source pixel in rows
            for (int srcY = top, dstY = destTop; srcY < srcBottom; srcY++, dstY++)
            {
                // Window reads reach center pixels outside the region on every side.
                int index = 0;

                // for each matrix row
                for (int matrixY = -center; matrixY <= center; matrixY++)
                {
                    // for each matrix column
                    for (int matrixX = -center; matrixX <= center; matrixX++)
                        values[index++] = source.GetPixel(left + matrixX, srcY + matrixY);
                }

                // compute first pixel
                SetHarmonicMeanPixel(destination, rank, sqrRank, maxValue, values, dstY, destLeft);

                // for all other pixels
                for (int srcX = srcStartX, dstX = destLeft; srcX < srcRight; srcX++, dstX++)
                {
                    // The window array is row-major, so the first rank - 1 entries of each window
                    // row shift down and the last slot takes the new column. The write to dstX + 1
                    // maps source column srcX to destination column destLeft + (srcX - left).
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

                        values[index++] = source.GetPixel(srcX + center, srcY + matrixY);
                    }

                    // compute pixel
                    SetHarmonicMeanPixel(destination, rank, sqrRank, maxValue, values, dstY, dstX + 1);
                }
            }
        }
        #endregion

        #region Private Methods (1)
        /// <summary>
        /// Example: rank 3 with eight values of 2 and one value of 1 gives sum = 8 × 0.5 + 1 = 5,
        /// then 9 / 5 = 1.8, which the int cast writes as 1.
        /// </summary>
        private static void SetHarmonicMeanPixel(IGrayscaleImage filteredGreyscaleImage, int rank, int sqrRank, int maxValue, int[] values, int destY, int destX)
        {
            float sum = 0.0f;
            for (int i = 0; i < sqrRank; i++)
            {
                // A zero sample writes 0 at once. Because 1.0f / 0 is positive infinity in float
                // arithmetic, sum becomes infinite, val becomes 0, and the final SetPixel writes 0
                // again.
                if (values[i] == 0)
                    filteredGreyscaleImage.SetPixel(destX, destY, 0);
                sum += 1.0f / values[i];
            }

            float val = sqrRank / sum;

            // check for maximum
            if (val > maxValue)
                val = maxValue;
            // set destination pixel
            filteredGreyscaleImage.SetPixel(destX, destY, (int)val);
        }
        #endregion
    }
}
