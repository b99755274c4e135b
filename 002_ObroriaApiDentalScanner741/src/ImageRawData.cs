/*
 * Raw image with its size and resolution, read row-major by FlatFieldCorrectionProcessor.
 */
namespace Obroria.Api.DentalScanner741
{
  internal class ImageRawData
  {
    public ushort[] PixelRawData { get; set; }
    public int Height { get; set; }
    public int Width { get; set; }
    public int Resolution { get; set; }
    public int Length { get { return PixelRawData.Length; } }
  }
}
