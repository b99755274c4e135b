/*
 * Image plate read modes, numbered 0 to 2 implicitly.
 */
namespace Obroria.Api.DentalScanner741
{
  public enum ImagePlateResolutionMode: int
  {
    StandardReadMode,
    FastReadMode,
    Reserve
  }
}
