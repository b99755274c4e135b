/*
 * Four plate sizes stored as bytes 0 to 3, named only by index.
 */
namespace Obroria.Api.DentalScanner741
{
  public enum ImagePlateSize : byte
  {
    PlateSize0,
    PlateSize1,
    PlateSize2,
    PlateSize3,
  }
}
