/*
 * Computes a median over a chosen subset of the neighbourhood, where the nonzero entries of a
 * square mask select which window positions count. PreProcess flattens the mask row by row, counts
 * the selected positions and fixes the median index, so it must run before any ComputePixel call.
 * PreProcessFilter supplies a scratch array sized to the selected count. Each ComputePixel call
 * fills that array, sorts it and reads the median index. The Mask setter validates its value, but
 * the constructor stores the mask as given.
 */
using System;

namespace Obroria.Imaging.Operators
{
    public class MaskedMedianFilter : ImagingImageFilter
    {
        private int[,] _mask;
        /// <summary>
        /// Row-major copy of _mask, so index y * width + x follows the same order as p11 to p33.
        /// </summary>
        private int[] _speedMask;
        private int _maskPoints;
        /// <summary>
        /// With 5 selected points this is 2, the middle of the sorted five. With 4 points it is
        /// also 2, which is the upper of the two middle values.
        /// </summary>
        private int _halfMaskPoints;
        private int _sqrRank;

        #region Public Constructors
        /// <summary>
        /// The all-ones default selects 9 points, so the median index is 4 and the result matches a
        /// plain 3-by-3 median.
        /// </summary>
        public MaskedMedianFilter()
            : this(new int[,] { { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 } })
        {
        }

        public MaskedMedianFilter(int[,] mask)
        {
            this._mask = mask;
        }
        #endregion

        #region Public Properties
        public override int Rank
        {
            // The rank comes from the mask's row count.
            get { return this._mask.GetLength(0); }
        }

        public int[,] Mask
        {
            get { return this._mask; }
            set
            {
                ValidateMask(value);
                this._mask = value;
            }
        }
        #endregion

        #region Protected Methods (4)
        protected override void PreProcess(IImagingImage image, RegionOfInterest roi)
        {
            base.PreProcess(image, roi);

            this._sqrRank = this.Rank * this.Rank;

            // process mask
            this._speedMask = new int[this._mask.GetLength(0) * this._mask.GetLength(1)];
            this._maskPoints = 0;

            int i = 0;
            for (int y = 0; y < this._mask.GetLength(0); y++)
            {
                for (int x = 0; x < this._mask.GetLength(1); x++)
                {
                    this._speedMask[i] = this._mask[y, x];
                    if (this._speedMask[i] != 0)
                        this._maskPoints++;
                    i++;
                }
            }

            // calculate halh of mask points
            this._halfMaskPoints = this._maskPoints / 2;
        }

        protected override object PreProcessFilter(IImagingImage image, RegionOfInterest roi, IImagingImage destinationImage, int yStart, int yHeight)
        {
            return new int[this._maskPoints];
        }

        protected override int ComputePixel(int p11, int p12, int p13, int p21, int p22, int p23, int p31, int p32, int p33, object threadLocalData)
        {
            int[] pixels = (int[])threadLocalData;
            int index = 0;

            // Only selected positions are copied, in window order. The last position needs no
            // index increment because nothing follows it.
            if (this._speedMask[0] != 0)
                pixels[index++] = p11;
            if (this._speedMask[1] != 0)
                pixels[index++] = p12;
            if (this._speedMask[2] != 0)
                pixels[index++] = p13;
            if (this._speedMask[3] != 0)
                pixels[index++] = p21;
            if (this._speedMask[4] != 0)
                pixels[index++] = p22;
            if (this._speedMask[5] != 0)
                pixels[index++] = p23;
            if (this._speedMask[6] != 0)
                pixels[index++] = p31;
            if (this._speedMask[7] != 0)
                pixels[index++] = p32;
            if (this._speedMask[8] != 0)
                pixels[index] = p33;

            Array.Sort(pixels);

            // return median value
            return pixels[this._halfMaskPoints];
        }

        protected override int ComputePixel(int[] data, object threadLocalData)
        {
            int[] pixels = (int[])threadLocalData;
            int index = 0;

            // parse matrix
            for (int i = 0; i < this._sqrRank; i++)
            {
                // The array overload applies the same selection, walking all _sqrRank window
                // positions.
                if (this._speedMask[i] != 0)
                    pixels[index++] = data[i];
            }

            // sort pixels
            Array.Sort(pixels);

            return pixels[this._halfMaskPoints];
        }
        #endregion

        #region Private Methods (1)
        /// <summary>
        /// Accepts only non-null square masks whose side is odd and at least 3, such as 3 or 5. A
        /// failed check throws ArgumentNullException or ArgumentException.
        /// </summary>
        private static void ValidateMask(int[,] mask)
        {
            if (mask == null)
                throw new System.ArgumentNullException("mask");

            // check for square rank
            if (mask.GetLength(0) != mask.GetLength(1))
                throw new System.ArgumentException();

            // check for minimum size
            if (mask.GetLength(0) < 3)
                throw new System.ArgumentException();

            // check for even rank
            if (mask.GetLength(0) % 2 == 0)
                throw new System.ArgumentException();
        }
        #endregion
    }
}
