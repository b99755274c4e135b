using System;
using Obroria.Imaging;

namespace Obroria.Imaging.TemplateMatching {
  /// <summary>
  /// This matcher calculates the "Correlation Coefficient"
  /// </summary>
  public class CorrelationCoefficientMatcher : TemplateMatcher {
    /// <summary>
    /// These fields are written once in PreProcessMatcher on the calling thread and only read by
    /// the worker threads. One instance should therefore not run two Apply calls at once.
    /// </summary>
    double _meanTemplate;
    double _sigmaTemplate;

    protected override void PreProcessMatcher(IImagingImage image, RegionOfInterest roi, IImagingImage template, RegionOfInterest templateRoi) {

      // calculate statistics for imageTemplate once for reuse every match
      ImagingImageStatistics statistics = template.GetStatistics(templateRoi);
      _meanTemplate = statistics.Mean;
      // The statistics give the sample deviation (n - 1); the window's deviation below is the
      // population one (n), so the template's is converted to match.
      _sigmaTemplate = statistics.StandardDeviation * Math.Sqrt((statistics.Count - 1.0) / statistics.Count);
    }

    protected override void ProcessMatcher(IGrayscaleImage image, RegionOfInterest roi, IGrayscaleImage template,
      RegionOfInterest templateRoi, GrayscaleImageFloat resultImage, int yStart, int yHeight) {

      int width = templateRoi.Width;
      int height = templateRoi.Height;
      int patternSize = width * height;

      // The score is stored at the template centre. For example, a 7x5 template puts the score for
      // position (0,0) at (3,2).
      int resultOffsetX = width / 2;
      int resultOffsetY = height / 2;

      // The band's first row is converted into result coordinates relative to the ROI top, then
      // shifted by the centre offset.
      int resultY = yStart - roi.Top + resultOffsetY;
      int imageY = yStart;

      for (int yPosition = 0; yPosition < yHeight; yPosition++) { //original image loop
        int imageX = roi.Left;
        // The number of positions tested per row is derived from the result image width, which
        // equals the ROI width.
        for (int xPosition = 0; xPosition < resultImage.Width - width + 1; xPosition++) {


          // Calculation of standard mean correlation based on mean and standard deviation
          // see http://mathworld.wolfram.com/StatisticalCorrelation.html

          double sumPixel = 0;
          double sumPixelSquared = 0;
          double sumPixelTimesTemplate = 0;

	
          for (int ty = 0; ty < height; ty++) {
            for (int tx = 0; tx < width; tx++) {
              // image: calculate all summs

              double p = image.GetPixel(imageX + tx, imageY + ty);
              // The template is read inside templateRoi, where its mean and sigma are taken from.
              double t = template.GetPixel(templateRoi.X + tx, templateRoi.Y + ty);

              sumPixel += p;
              sumPixelSquared += p*p;

              sumPixelTimesTemplate += p*t;


            }
          }

          // This computes covariance = E[p*t] - E[p]*E[t] and divides it by the image patch sigma
          // times the template sigma.
          double meanPixel = sumPixel / patternSize;
          double correlation = (sumPixelTimesTemplate / patternSize) - (meanPixel * _meanTemplate);
          // Zero covariance maps to -1 instead of 0. This also avoids dividing 0 by 0 when the
          // patch or the template has zero variance.
          double result = (correlation == 0) ? -1 : (correlation / (Math.Sqrt((sumPixelSquared / patternSize) - (meanPixel * meanPixel)) * _sigmaTemplate));
          // rounding errors can lead to an overshooting < -1.0d or > 1.0d, correct quickly ..
          if (result > 1.0d) result = 1.0d; else if (result < -1.0d) result = -1.0d;
          resultImage.SetPixel(resultOffsetX + xPosition, resultY + yPosition, (float)result);

          imageX++;
        }
        imageY++;
      }

    }

  }
}
