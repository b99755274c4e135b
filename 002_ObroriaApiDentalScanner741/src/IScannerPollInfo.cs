/*
 * Read-only snapshot of polled scanner values. ScannerPollInfo reads every value from one alive
 * answer telegram.
 */
using System.Drawing;
using System.Net;

namespace Obroria.Api.DentalScanner741
{
  public interface IScannerPollInfo
  {
    int ImagingPlateType { get; }
    Size ImagingPlateSize { get; }
    int ErrorSource { get; }
    int ErrorReason { get; }
    int Hv { get; }
    bool HostConnected { get; }
    IPAddress HostIp { get; }
    ushort Resolution { get; }
    int ScanCount { get; }
    ushort KeyState { get; }
    int ImagingPlateActualSize { get; }
    int LaserPower { get; }
    int ProcessPercent { get; }
    int ImageAvail { get; }
  }
}
