using System;
using System.Drawing;
using System.Diagnostics;

using UInt8 = System.Byte;
using UInt16 = System.UInt16;
using UInt32 = System.UInt32;

using Int8 = System.SByte;
using Int16 = System.Int16;
using Int32 = System.Int32;

using Single = System.Single;
using Double = System.Double;

namespace Obroria.Imaging
{
    /// <summary>
    /// Represents a floating point precision grayscale image.
    /// </summary>
    public class GrayscaleImageFloat : GrayscaleImageBase<Single>
    {
        public GrayscaleImageFloat() : this(0, 0) { }
        /// <summary>
        /// The default value range is [0,1], so stored values equal brightness.
        /// </summary>
        public GrayscaleImageFloat(Int32 width, Int32 height) : this(width, height, 0, 1) { }
        public GrayscaleImageFloat(Size size) : this(size.Width, size.Height) { }
        public GrayscaleImageFloat(Int32 width, Int32 height, Single minValue, Single maxValue) : base(SampleResolution.Float, width, height) {
            // minValue equal to maxValue is allowed, which makes the normalization factor
            // infinite.
            if (minValue > maxValue) throw new ArgumentException("minValue is greater than maxValue");
            MinValue = minValue;
            MaxValue = maxValue;
            UpdateNormalizationFactor();
        }
        public GrayscaleImageFloat(Size size, Single minValue, Single maxValue) : this(size.Width, size.Height, minValue, maxValue) { }
        /// <summary>
        /// Retrieves the brightness of the specified pixel as a normalized value whose range is [0,1]
        /// </summary>
        /// <param name="x">X position.</param>
        /// <param name="y">Y position.</param>
        public override Single GetBrightness(Int32 x, Int32 y) {
            // Maps [MinValue, MaxValue] to [0,1]. For range [10,20], a value of 15 gives 0.5.
            // Values outside the range are not clamped.
            return (Data[y * Width + x] - MinValue) * _normalizationFactor;
        }

        /// <summary>
        /// Retrieves the brightness of the specified pixel as a normalized value whose range is [0,1]
        /// </summary>
        /// <param name="p">The value to be retrieved.</param>
        public override Single GetBrightness(Point p) {
            return (Data[p.Y * Width + p.X] - MinValue) * _normalizationFactor;
        }

        /// <summary>
        /// Sets the brightness of the specified pixel as a normalized value whose range is [0,1].
        /// </summary>
        /// <param name="x">X position.</param>
        /// <param name="y">Y position.</param>
        /// <param name="brightness">Normalized brightness whose range is [0,1].</param>
        public override void SetBrightness(Int32 x, Int32 y, Single brightness) {
            Debug.Assert(brightness >= 0f && brightness <= 1f);
            // Inverse of GetBrightness. For range [10,20], brightness 0.5 stores 0.5 * 10 + 10 =
            // 15.
            Data[y * Width + x] = brightness / _normalizationFactor + MinValue;
        }

        /// <summary>
        /// Sets the brightness of the specified pixel as a normalized value whose range is [0,1].
        /// </summary>
        /// <param name="p">The location of the value to be stored.</param>
        /// <param name="brightness">Normalized brightness whose range is [0,1].</param>
        public override void SetBrightness(Point p, Single brightness) {
            Debug.Assert(brightness >= 0f && brightness <= 1f);
            Data[p.Y * Width + p.X] = brightness / _normalizationFactor + MinValue;
        }

        /// <summary>
        /// Gets an object that describes various statistics about the image. 
        /// </summary>
        /// <param name="roi:">Specifies the portion of the image to analyze. Set to null to analyze the entire image.</param>
        public override ImagingImageStatistics GetStatistics(RegionOfInterest roi) {
            return new GrayscaleImageFloatStatistics(this, roi);
        }
        protected override void FillBins(Int32[] bins, Int32 yStart, Int32 height, RegionOfInterest roi) {
            if (roi.Mask != null && !(roi.Mask is IGrayscaleImage)) throw new NotSupportedException();
            IGrayscaleImage mask = (IGrayscaleImage)roi.Mask;
            // Spreads the value range across bins 0 to Length - 1. For 256 bins over [0,1], a
            // value of 0.5 goes to bin 127 after truncation. A value outside the range goes to
            // the nearest end bin.
            float binsFactor = (bins.Length - 1) / (MaxValue - MinValue);
            Int32 xStart = roi.X;
            Int32 width = roi.Width;
            Int32 xEnd = xStart + width;
            Int32 yEnd = yStart + height;
            if (mask == null) {
                for (Int32 y = yStart; y < yEnd; y++) {
                    Int32 index = y * Width + xStart;
                    // Note that yStart and height describe a partition of the rows, while the x
                    // extent comes from the ROI.
                    for (Int32 x = xStart; x < xEnd; x++) bins[ToBinIndex((Data[index++] - MinValue) * binsFactor, bins.Length)]++;   // Converts each value in image data to a bin index
                }
            } else {
                Int32 roiY = roi.Y;
                for (Int32 y = yStart; y < yEnd; y++) {
                    Int32 index = y * Width + xStart;
                    // The mask is read in ROI-relative coordinates, so mask (0,0) corresponds to
                    // the ROI origin (roi.X, roi.Y).
                    Int32 maskY = y - roiY;
                    for (Int32 x = 0; x < width; x++, index++)
                        if (mask.GetPixel(x, maskY) != 0)// if value is 0 => discard it
                            bins[ToBinIndex((Data[index] - MinValue) * binsFactor, bins.Length)]++;   // Converts each value in image data to a bin index
                }
            }
        }
        private static Int32 ToBinIndex(Single scaled, Int32 binCount) {
            if (!(scaled > 0f)) return 0;
            if (scaled >= binCount - 1) return binCount - 1;
            return (Int32)scaled;
        }
        private void UpdateNormalizationFactor() {
            // Must be rerun whenever MinValue or MaxValue changes. Otherwise brightness keeps
            // using the old range.
            _normalizationFactor = 1.0f / (MaxValue - MinValue);
        }
        private Single _normalizationFactor = 1.0f;
    }
}
