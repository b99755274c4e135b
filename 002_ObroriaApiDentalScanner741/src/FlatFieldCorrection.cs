using System;
using System.Collections.Generic;
using System.Linq;
using Obroria.Api.DentalScanner741.Exceptions;

namespace Obroria.Api.DentalScanner741
{
    /// <summary>
    /// when transfered the xray image may be optically distorted
    /// values are like a rubber band (shift, scale [a, b])
    /// correction is mathematical (shift + scale)
    /// </summary>
    public class FlatFieldCorrection
    {
        /// <summary>
        /// The correction buffer holds one byte per 22-unit chunk at this resolution.
        /// </summary>
        public const int DefaultResolution = 22;

        public const int MaxCorrectionPixelsCount = 25;

        #region properties

        public int SerialNumber { get; set; }

        public double MinRange { get; set; }

        public double MaxRange { get; set; }

        public int BufferSize { get { return this.CorrectionBufferBytes.Count; } }

        public int FlatfieldCorrVersion { get; set; }

        public ICollection<byte> CorrectionBufferBytes { get; set; }

        #endregion properties

        /// <summary>
        /// interpolates values in order to process flatfield corrections on another dpi than 22
        /// hence, final frame resolution won't have to equal scanner resolution plus, pixels from next column will also required here
        /// result list may have more or less entries than width, as more precise flat field data may have been transmitted
        /// the factor will then be derived from original flat field data length and final frame width
        /// if data length is low but the more high-resolution scan is required, flat field data will be repeated to fit in
        /// but never more than 25 pixels
        ///
        /// do note that processing of factors does not access image data and hence is ought to be quite performant - no matter what final frame size
        ///
        /// </summary>
        public double[] InterpolateCorrectionValues(int resolution, int width)
        {
            // This compares requested and available widths in resolution times pixels. For
            // example, resolution 25 and width 100 give 2500; a buffer of 100 bytes covers 2200.
            double bufferWidth = resolution * width;
            double scannerWidth = FlatFieldCorrection.DefaultResolution * this.BufferSize;

            if (bufferWidth > scannerWidth)
            {
                // In the example above, 300 extra units need ceil(300 / 22) = 14 repeated bytes.
                int numberOfChunksToRepeat = (int)Math.Ceiling((bufferWidth - scannerWidth) / DefaultResolution);
                if (numberOfChunksToRepeat > MaxCorrectionPixelsCount)
                {
                    throw new FlatFieldInconsistencyException(
                        string.Format("resolution ={0}, BufferSize={1}, width={2}", resolution, this.BufferSize, width));
                }

                // This changes CorrectionBufferBytes permanently. Repeated calls keep growing the
                // buffer and change BufferSize for later calls. An empty buffer throws here.
                byte lastCorrectionValue = this.CorrectionBufferBytes.ToList().Last();
                for (int i = 0; i < numberOfChunksToRepeat; i++)
                {
                    this.CorrectionBufferBytes.Add(lastCorrectionValue);
                }
            }

            double[] normalizedCorrectionValues = this.NormalizedCorrectionValues();

            if (resolution == DefaultResolution) //in this case, we don't need to interpolate anything
            {
                // At the default resolution the values map one to one; fewer than width values are
                // returned if the buffer is shorter.
                var result = normalizedCorrectionValues.Take(width);

                return result.ToArray();
            }

            var finalCorrectionFactors = new List<double>();
            // Interpolation reads index chunkNumber plus 1, so the last usable chunk is Length
            // minus 2.
            int maxIndex = normalizedCorrectionValues.Length - 2;

            for (int i = 0; i < width; i++)
            {
                // Pixel i lies at i times resolution units. For example, resolution 25 at i = 3
                // gives 75, which is chunk 3 at position 9/22.
                int cumulativeInterpolationValue = i * resolution;
                int chunkNumber = cumulativeInterpolationValue / DefaultResolution;

                if (chunkNumber > maxIndex)
                {
                    // Pixels beyond the buffer are dropped, so the result can be shorter than
                    // width.
                    break;
                }

                double normalizedPositionInChunk = ((cumulativeInterpolationValue % DefaultResolution) / (double)DefaultResolution);
                double interpolatedValue = this.FindInterpolatedValue(chunkNumber, normalizedPositionInChunk, normalizedCorrectionValues);
                finalCorrectionFactors.Add(interpolatedValue);
            }

            return finalCorrectionFactors.ToArray();
        }

        #region private members

        private double[] NormalizedCorrectionValues()
        {
            double correctionFactorStep = this.ComputeCorrectionFactorStep();
            var normalizedCorrectionValues = this.CorrectionBufferBytes.Select(value =>
            {
                double correctionFactor = this.CorrectionFactor(value, correctionFactorStep);
                return correctionFactor;
            });
            return normalizedCorrectionValues.ToArray();
        }

        private double FindInterpolatedValue(
            int chunkNumber,
            double normalizedPositionInChunk,
            double[] normalizedCorrectionValue)
        {
            double leftBoundaryValue = normalizedCorrectionValue[chunkNumber];
            double rightBoundaryValue = normalizedCorrectionValue[chunkNumber + 1];

            double intervalValue = rightBoundaryValue - leftBoundaryValue;

            // This is linear interpolation between neighbouring chunks; position 0 gives the left
            // value.
            double result = (intervalValue * normalizedPositionInChunk) + leftBoundaryValue;
            return result;
        }

        private double CorrectionFactor(byte correctionValueByte, double correctionFactorStep)
        {
            // Maps a byte to MinRange plus byte times step; byte 0 gives MinRange and byte 254
            // gives MaxRange.
            double result = this.MinRange + (correctionValueByte * correctionFactorStep);
            return result;
        }

        private double ComputeCorrectionFactorStep()
        {
            const int maxValue = 254; // we need the range from 0 to 254 to go from min to max adjustment
            // The step is one 254th of the range; byte 255 goes slightly past MaxRange.
            double step = (this.MaxRange - this.MinRange) / maxValue;
            return step;
        }

        /// <summary>
        /// if interpolation is possible return true otherwise false
        /// </summary>
        public bool CanProcessesImage(int resolution, int imageWidth)
        {
            var scannerTotalWidth = DefaultResolution * this.BufferSize;
            var value = resolution * imageWidth;

            // This uses the same width comparison as the repeat check in
            // InterpolateCorrectionValues. A false result here means that method would need to
            // extend the buffer.
            bool result = (value <= scannerTotalWidth);
            return result;
        }

        #endregion private members
    }
}
