/*
 * Exposes a scanner's identity and scan count, read lazily from the device. The first property
 * read that finds no cached info telegram asks the device for one. Later reads use that cached
 * telegram, so the values are never refreshed while this object lives.
 */
using System;
using System.Text;
using Obroria.Api.DentalScanner741.Communication.Telegrams;
using Obroria.Api.DentalScanner741.Exceptions;

namespace Obroria.Api.DentalScanner741
{
  public class ScannerInfo : IScannerInfo
  {
    private GetScannerInfoAnswerTelegram _infoTelegram;
    private GetVersionAnswerTelegram _versionTelegram;

    /// <summary>
    /// Rejecting a null device here lets every later fetch use Device without a check.
    /// </summary>
    internal ScannerInfo(DentalScannerDevice device)
    {
      if (device == null)
      {
        throw new ArgumentNullException("device");
      }
      Device = device;
    }

    public Version MainFirmware
    {
      get
      {
        if (_infoTelegram == null)
        {
          UpdateScannerInfo();
        }
        return _infoTelegram.MainFirmwareVersion;
      }
    }

    public Version FpgaVersion
    {
      get
      {
        if (_infoTelegram == null)
        {
          UpdateScannerInfo();
        }
        return _infoTelegram.FpgaVersion;
      }
    }

    public string SerialNumber
    {
      get
      {
        if (_infoTelegram == null)
        {
          UpdateScannerInfo();
        }
        // For a numeric serial 42, the format gives 741-0042. Longer numbers are not cut, so 12345
        // gives 741-12345.
        return String.Format("741-{0:0000}", _infoTelegram.SerialNumber);
      }
    }

    public int ScanCounter
    {
      get
      {
        if (_infoTelegram == null)
        {
          UpdateScannerInfo();
        }
        return _infoTelegram.ScanCounter;
      }
    }

    public string HardwareInfo
    {
      get
      {
        if (_infoTelegram == null)
        {
          UpdateScannerInfo();
        }
        // Upper-case hex padded to four digits: 255 becomes 00FF.
        return _infoTelegram.HardwareInfo.ToString("X4");
      }
    }

    private DentalScannerDevice Device { get; set; }

    /// <summary>
    /// Reading the properties here can trigger the device fetch, so ToString may communicate with
    /// the scanner.
    /// </summary>
    public override string ToString()
    {
      var builder = new StringBuilder();
      builder.AppendFormat("Serial number: {0}", SerialNumber);
      builder.AppendFormat("Main firmware version: {0}", MainFirmware);
      builder.AppendFormat("FPGA vesion: {0}", FpgaVersion);
      builder.AppendFormat("Hardware information: {0}", HardwareInfo);
      return builder.ToString();
    }

    private void UpdateScannerInfo()
    {
      _infoTelegram = Device.GetScannerInfo();
    }

    private void UpdateScannerVersion()
    {
      // Version retrieval refuses to run unless the device reports a connection.
      if (!Device.IsConnected)
      {
        throw new DeviceNotStartedException("Device must be selected!");
      }
      _versionTelegram = TelegramFactory.GetVersion().Send(Device);
    }
  }
}
