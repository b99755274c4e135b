namespace Obroria.Api.DentalScanner741
{
  /// <summary>
  /// Public, simplified scanner state mapped from the internal device state codes.
  /// </summary>
  public enum ScannerState
  {
    /// <summary>
    /// No information available.
    /// </summary>
    Undefined,
    /// <summary>
    /// No response from scanner device. Scanner have to be started.
    /// </summary>
    NotAvailable,
    /// <summary>
    /// Scanner is starting. 
    /// </summary>
    Initialization,
    /// <summary>
    /// Scanner is ready to receive commands
    /// </summary>
    Ready,
    /// <summary>
    /// Device are captured by local or remote host application and no communication to other hosts is possible until device are released 
    /// </summary>
    Locked,
    /// <summary>
    /// Scanning process is running or in wait state
    /// </summary>
    Scanning,
    /// <summary>
    /// Scan has been completed succsessfully. No host are connected to the scanner. Image can be transfered to host by GetImage(full name with path)
    /// </summary>
    ScanCompleted,
    /// <summary>
    /// Scanner is stopped due to an error. Use Error to retrieve the detailed error information.
    /// </summary>
    Error,
    /// <summary>
    /// Cleaning process is running.
    /// </summary>
    MovingToCleaningPosition,
    /// <summary>
    /// Has no summary of its own; the summary above belongs to MovingToCleaningPosition.
    /// </summary>
    Cleaning,
    /// <summary>
    /// Erase process is running or in wait state.
    /// </summary>
    Erasing,
    /// <summary>
    /// Unloading process is running.
    /// </summary>
    Unloading,
    /// <summary>
    /// Manual mode is active.
    /// </summary>
    ManualMode,
    /// <summary>
    /// Scanner is waiting for the ImagePlate. Current or scanned image is erased.
    /// </summary>
    WaitingForImagePlate,
    /// <summary>
    /// Scanner have a new grabbed image or a available image (firmware 1.5  or later)
    /// </summary>
    HaveAImage,
    /// <summary>
    /// Scannerbusy because scanneris waitingfor instertion of plate. A current image might be available (ImageAvail != 0)
    /// </summary>
    WaitingForImagePlateBusy,
    /// <summary>
    /// Imaging plate type selection failed. Use Error to retrieve the detailed error information.
    /// </summary>
    ImagePlateTypeSelectionFailure,
    /// <summary>
    /// Imaging plate orientation failed. Use Error to retrieve the detailed error information.
    /// </summary>
    ImagePlateOrientationFailure,
    /// <summary>
    /// Scanner is ready to scan
    /// </summary>
    ReadyForScanning,

    /// <summary>
    /// Set explicitly to 19, which is the value ReadyForScanning already has by counting, so the
    /// two compare equal; members after it continue from 20.
    /// </summary>
    FirmwareUpdateStarted = 19,
    FirmwareUpdateFlashErase,
    FirmwareUpdateProgramming,
    FirmwareUpdateVerify,
    FirmwareUpdatePassed,
    FirmwareUpdateFailed,

    /// <summary>
    /// Follows FirmwareUpdateFailed and so has the value 25.
    /// </summary>
    LostImageFound,

    /// <summary>
    /// The scanner reports an internal state without a state of its own while a host holds it.
    /// </summary>
    IsSelected,

    /// <summary>
    /// The scanner reports an internal state without a state of its own while no host holds it.
    /// </summary>
    IsDeselected,

    /// <summary>
    /// Further states of a scan, erase, rescue or self-test; the scanner does not report them
    /// through this API.
    /// </summary>
    CleaningFinished,
    SelfTest,
    TestMode,
    Transferring,
    ImagePlateReadFailure,
    Committing,
    EraseFailure,
    Poweroff,
    RescueComplete,
    RescueFailure,
    ScanInterrupted,
    HostConnectionLost,
    FilterError,
  }
}
