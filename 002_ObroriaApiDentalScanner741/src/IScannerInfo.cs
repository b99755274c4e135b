/*
 * Read-only scanner identity and scan count. ScannerInfo implements it by fetching the data once
 * and caching it.
 */
using System;

namespace Obroria.Api.DentalScanner741
{
  public interface IScannerInfo
  {
    Version MainFirmware { get; }
    Version FpgaVersion { get; }
    string SerialNumber { get; }
    int ScanCounter { get; }
    string HardwareInfo { get; }
    string ToString();
  }
}
