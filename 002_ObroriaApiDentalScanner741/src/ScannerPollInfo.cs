/*
 * Adapts one alive answer telegram to the public poll-info contract. The telegram is held for the
 * object's lifetime, and every getter reads the matching telegram value again on each call.
 */
using Obroria.Api.DentalScanner741.Communication.Telegrams;
using System.Net;
using System.Drawing;

namespace Obroria.Api.DentalScanner741
{
  internal class ScannerPollInfo : IScannerPollInfo
  {
    private AliveAnswerTelegram _aliveAnswerTelegram;

    /// <summary>
    /// The telegram is not checked for null; a null telegram makes each getter throw
    /// NullReferenceException.
    /// </summary>
    public ScannerPollInfo(AliveAnswerTelegram aliveAnswerTelegram)
    {
      _aliveAnswerTelegram = aliveAnswerTelegram;
    }

    public int ImagingPlateType
    {
      get { return _aliveAnswerTelegram.ImagingPlateType; }
    }

    public Size ImagingPlateSize
    {
      // Size is a struct, so each caller gets its own copy of the plate dimensions.
      get { return _aliveAnswerTelegram.ImagingPlateSize; }
    }

    public int ErrorSource
    {
      get { return _aliveAnswerTelegram.ErrorSource; }
    }

    public int ErrorReason
    {
      get { return _aliveAnswerTelegram.ErrorReason; }
    }

    public int Hv
    {
      get { return _aliveAnswerTelegram.Hv; }
    }

    public bool HostConnected
    {
      get { return _aliveAnswerTelegram.HostConnected; }
    }

    public IPAddress HostIp
    {
      get { return _aliveAnswerTelegram.HostIp; }
    }

    public ushort Resolution
    {
      get { return _aliveAnswerTelegram.Resolution; }
    }

    public int ScanCount
    {
      get { return _aliveAnswerTelegram.ScanCount; }
    }

    public ushort KeyState
    {
      get { return _aliveAnswerTelegram.KeyState; }
    }

    public int ImagingPlateActualSize
    {
      get { return _aliveAnswerTelegram.ImagingPlateActualSize; }
    }

    public int LaserPower
    {
      get { return _aliveAnswerTelegram.LaserPower; }
    }

    public int ProcessPercent
    {
      get { return _aliveAnswerTelegram.ProcessPercent; }
    }

    public int ImageAvail
    {
      get { return _aliveAnswerTelegram.ImageAvail; }
    }
  }
}
