/*
 * Corrects columns: FlatFieldCorrection gives one factor per image column, and each pixel is
 * divided by its column's factor and clamped to 16 bits.
 */
using System;

namespace Obroria.Api.DentalScanner741
{
  internal class FlatFieldCorrectionProcessor
  {
    public static ushort[] Process(ImageRawData imageRawData, FlatFieldCorrection flatFieldCorrection)
    {
      double[] correctionValuesNorm = flatFieldCorrection.InterpolateCorrectionValues(imageRawData.Resolution, imageRawData.Width);
      return ProsessImageWithCorrection(imageRawData, correctionValuesNorm);
    }

    private static ushort[] ProsessImageWithCorrection(ImageRawData imageRawData, double[] correctionValuesNorm)
    {
      if (correctionValuesNorm.Length != imageRawData.Width)
      {
        throw new Exception("CorrectionValues size doesn't match width of the corrected image");
      }
      // PixelRawData must hold at least Height times Width values; any values beyond that stay
      // zero in the result.
      ushort[] rawCorrected = new ushort[imageRawData.Length];
      ushort[] rawData = imageRawData.PixelRawData;
      for (int y = 0; y < imageRawData.Height; y++)
      {
        for (int x = 0; x < imageRawData.Width; x++)
        {
          int pos = y * imageRawData.Width + x;
          ushort value = rawData[pos];
          double corVal = correctionValuesNorm[x];
          // A factor below one brightens the pixel: 1000 / 0.8 gives 1250. The cast truncates, so
          // 1000 / 0.7 gives 1428. 1000 / 0.01 gives 100000, which is clamped to 65535.
          uint newValue = (uint)(value / corVal);
          if (newValue > ushort.MaxValue)
          {
            newValue = ushort.MaxValue;
          }
          rawCorrected[pos] = (ushort)newValue;
        }
      }
      return rawCorrected;
    }
  }
}
