/*
 * Public contract for one network scanner. It offers settable device and display properties,
 * read-only state and poll snapshots, change events, and commands for selecting, scanning,
 * erasing, moving the plate, display pages and firmware. The events use plain EventHandler, so a
 * listener gets no value in the arguments and reads the matching property, such as State after
 * StateChanged.
 */
using System;
using System.Drawing;
using System.Net;

namespace Obroria.Api.DentalScanner741
{
  public interface IDentalScanner
  {
    IPAddress ConnectedPcIpAddress { get; }
    string ConnectedPcName { get; }
    ushort DisplayBacklightBrightness { get; set; }
    FlatFieldCorrection FlatFieldCorrection { get; set; }
    ushort ButtonSensitivity { get; set; }
    ushort DiplayStandByTime { get; set; }
    IErrorInfo Error { get; }
    void SetStandByTimeout(ushort time);
    void SetAlivePollingTime(ushort timeInMilliSeconds);
    /// <summary>
    /// UserArea and PatientData are raw byte arrays; this contract fixes no length for them.
    /// </summary>
    byte[] UserArea { get; set; }
    int Gain { get; set; }
    int ImagePlateType { get; set; }
    IScannerInfo Info { get; }
    IScannerPollInfo PollInfo { get; }
    IPAddress IpAddress { get; set; }
    bool IsConnected { get; }
    ushort KeyState { get; }
    string Name { get; set; }
    byte[] PatientData { get; set; }
    int Port { get; set; }
    int ProcessPercent { get; }
    byte[] AllStoredData { get; }
    int Resolution { get; }
    ImagePlateResolutionMode ResolutionMode { get; set; }
    ScannerState State { get; }
    IPAddress SubnetMask { get; set; }
    int ImageAvail { get; }

    event EventHandler ConnectedPcIpAddressChanged;
    event EventHandler ErrorChanged;
    event EventHandler GainChanged;
    event EventHandler ImagePlateTypeChanged;
    event EventHandler ImageAvailAfterEarseChanged;
    event EventHandler KeyStateChanged;
    event EventHandler ProcessPercentChanged;
    event EventHandler ResolutionChanged;
    event EventHandler StateChanged;

    void ClearPatientData();
    void ChangeDeviceIpAddress(IPAddress ipAddress);
    void ChangeDeviceIpAddress(IPAddress ipAddress, IPAddress subNetMask);
    /// <summary>
    /// The ChangeDeviceIpAddress overloads add a subnet mask and then a port; only the last one
    /// also takes a gateway.
    /// </summary>
    void ChangeDeviceIpAddress(IPAddress ipAddress, IPAddress subNetMask, int port);
    void ChangeDeviceIpAddress(IPAddress ipAddress, IPAddress subNetMask, IPAddress gateway, int port);
    void ClearDisplay();
    void Reset();
    void DisplayOnScreen(Point startPosition, Image image, short key1, short key2, short key3, short key4);
    void DisplayPage(int page);
    /// <summary>
    /// Dispose is declared directly and the interface does not derive from IDisposable, so a using
    /// statement needs the concrete type or a cast.
    /// </summary>
    void Dispose();
    void EndCleaningPosition();
    void Erase();
    void GetImage(string path);
    int GetImageTransferTime();
    int GetImagingPlateType();
    /// <summary>
    /// Takes the address, mask, port and a log file path, and reports the outcome as a bool, as
    /// Scan, SelectDevice and ReleaseDevice also do.
    /// </summary>
    bool InitializeAndSelect(IPAddress ipAddress, IPAddress subNetMask, int port, string logFilePath);
    void ManualMode(bool mode);
    void MoveToCleaningPosition();
    void MoveToLoadingPosition();
    bool ReleaseDevice();
    bool Scan();
    bool SelectDevice();
    void SetDisplayOn(bool state);
    void SetDisplayLed(int value);
    void SetDisplayLed(bool onOff);
    void SetBuzzerOn(bool onOff);
    void SetKeyboardOn(bool onOff);
    void SetDisplayPage(int pageNo, Point point, Image image, short key1, short key2, short key3, short key4);
    /// <summary>
    /// This overload adds showDirectly; the one above leaves it out.
    /// </summary>
    void SetDisplayPage(int pageNo, Point point, Image image, bool showDirectly, short key1, short key2, short key3, short key4);
    void UnloadImagePlate();
    void ClearDeviceErrors();
    void UpdateFirmware(string filename);
    void RetractSlider();
    /// <summary>
    /// ImagePlateSize has only a setter, so reading it through this interface does not compile.
    /// </summary>
    int ImagePlateSize { set; }
    void SuspendStatePolling();
  }
}
