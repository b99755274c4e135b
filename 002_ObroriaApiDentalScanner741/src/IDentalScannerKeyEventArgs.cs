/*
 * Event-argument contract that carries one read-only 16-bit key state.
 */
namespace Obroria.Api.DentalScanner741
{
  public interface IDentalScannerKeyEventArgs
  {
    ushort KeyState { get; }
  }
}
