/*
 * Severity classes. ErrorInfo derives every one except CommunicationTimeout from the error number.
 */
namespace Obroria.Api.DentalScanner741
{
  public enum ErrorType
  {
    InitializationError,
    CommunicationTimeout,
    Warning,
    CriticalError,
    FatalError,
  }
}
