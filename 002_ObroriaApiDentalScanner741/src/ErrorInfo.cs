/*
 * Holds a scanner error number and source, and derives the severity from the number. Setting
 * Number, including through either constructor, reruns the classification and overwrites Type.
 * ToString joins the three fields into one text.
 */
using System.Reflection;
using System.Text;

namespace Obroria.Api.DentalScanner741
{
  [Obfuscation(Feature = "cw symbol renaming", Exclude = true)]
  public class ErrorInfo : IErrorInfo
  {
    private int _number;

    [Obfuscation(Feature = "cw symbol renaming", Exclude = true)]
    public ErrorType Type { get; set; }

    [Obfuscation(Feature = "cw symbol renaming", Exclude = true)]
    public int Number
    {
      get { return _number; }
      set
      {
        _number = value;
        UpdateErrorType();
      }
    }

    [Obfuscation(Feature = "cw symbol renaming", Exclude = true)]
    public int Source { get; set; }

    [Obfuscation(Feature = "cw symbol renaming", Exclude = true)]
    public override string ToString()
    {
      var builder = new StringBuilder();
      builder.AppendFormat("Error Type: {0}", Type);
      builder.AppendFormat("Error Number: {0}", Number);
      builder.AppendFormat("Error Source: {0}", Source);
      return builder.ToString();
    }

    /// <summary>
    /// Ranges are checked in order: below 4000 (negatives too) is Warning, 4000–5999 CriticalError,
    /// 6000–7999 FatalError, 50000 and up InitializationError, and 8000–49999 falls back to
    /// Warning. For example, 4500 gives CriticalError and 9000 gives Warning.
    /// </summary>
    private void UpdateErrorType()
    {
      if (Number < 4000)
      {
        Type = ErrorType.Warning;
      }
      else if (Number < 6000)
      {
        Type = ErrorType.CriticalError;
      }
      else if (Number < 8000)
      {
        Type = ErrorType.FatalError;
      }
      else if (Number >= 50000)
      {
        Type = ErrorType.InitializationError;
      }
      else
      {
        Type = ErrorType.Warning;
      }
    }

    public ErrorInfo()
    {
      Number = 0;
      Source = 0;
    }

    public ErrorInfo(int number, int source)
    {
      Number = number;
      Source = source;
    }
  }
}
