/*
 * Error contract with a settable type, number and source; ErrorInfo implements it.
 */
namespace Obroria.Api.DentalScanner741
{
  public interface IErrorInfo
  {
    ErrorType Type { get; set; }
    int Number { get; set; }
    int Source { get; set; }
    string ToString();
  }
}
