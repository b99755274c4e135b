/*
 * Byte command codes for scanner telegrams. Many names share a code, so a byte converted to this
 * enum has no reliable name: ToString may return any of the aliases, and a switch cannot list two
 * aliases as separate cases.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
  internal enum DentalScannerCommand : byte
  {
    /// <summary>
    /// The code 0x05 is also used by GetFlatfieldCorrectionBuffer further down.
    /// </summary>
    SetHostName = 0x05,
    SetClientName = 0x07,
    GetErrorState = 0xD0,
    GetVersion = 0xDF,
    /// <summary>
    /// Reset (0xFF) is a different code from HardwareReset (0xFD). 0xFD is also ResetDevice,
    /// HardwareResetNoAnswer and AbortBindingHost.
    /// </summary>
    Reset = 0xff,
    HardwareReset = 0xFD,

    SetNetworkParameters = 0x62,
    Standby = 0x70,
    /// <summary>
    /// Buzzer, Keyboard, ProximetySensor, GetKeyState and TransmissionConf all equal 0x71.
    /// </summary>
    Buzzer = 0x71,
    Keyboard = 0x71,
    ProximetySensor = 0x71,
    GetState = 0xA8,
    SetState = 0xA9,
    WriteEeprom = 0x60,
    ReadEeprom = 0x61,
    WriteParam = 0xE0,
    /// <summary>
    /// ReadParam and ReadRamParamPage are both 0xE5, while WriteParam (0xE0) and
    /// WriteEepromParamPage (0xE8) differ.
    /// </summary>
    ReadParam = 0xE5,
    WriteParamPageToEeprom = 0xE6,
    ReadParamPageFromEeprom = 0xE7,
    SetResolution = 0xAA,
    GetResolution = 0xAB,
    SetGain = 0xAC,
    GetGain = 0xAD,
    SetIpType = 0xAE,
    SetIpSize = 0xAF,
    SetFlatfieldCorrection = 0xDD,
    GetFlatfieldCorrection = 0xDE,
    GetFlatfieldCorrectionBuffer = 0x05,
    ResetIpState = 0xB0,
    GetSettings = 0xB1,
    ReadUserArea = 0xB3,
    WriteUserArea = 0xB2,

    SetEraseLed = 0xD7,
    GetAdc10 = 0x34,
    GetAdc16 = 0x35,
    AdcToSram = 0x36,
    GetC167Inputs = 0x39,
    SetC167Outputs = 0x3A,
    AdcToSramNoY = 0x3B,
    GetSensors = 0x3C,
    SetSensors = 0x3D,
    I2CTest = 0x50,
    I2CRead = 0x57,
    I2CWrite = 0x58,
    SetDac = 0x5C,
    SetDacMux = 0x5D,
    TestGalvo = 0x64,
    ParamPageToSram = 0x65,
    Adc10Read = 0x67,
    SetAdcOffset = 0x68,
    SetKey = 0x6C,
    DoorServo = 0x6E,
    IpHome = 0xA0,
    IpLoad = 0xA1,
    IpInsert = 0xA2,
    IpScan = 0xA4,
    IpErase = 0xA6,
    IpUnload = 0xA7,
    GetKeyState = 0x71,
    FpgaReset = 0x91,
    FpgaWrite = 0x92,
    FpgaRead = 0x93,
    FpgaWriteBit = 0x94,
    ReadYRamp = 0x96,
    FpgaTestSram = 0x9D,
    SetHv = 0xD8,
    GetPowerOnTime = 0xDA,
    MoveReference = 0xE1,
    MovePos = 0xE2,
    MovePosSpeed = 0xE4,
    ReadRamParamPage = 0xE5,
    WriteEepromParamPage = 0xE8,

    /// <summary>
    /// From here on, most names alias earlier codes. For example, GetStatus equals GetErrorState
    /// (0xD0) and ErrorInit equals ResetIpState (0xB0). Only the last five members are new values.
    /// </summary>
    GetStatus = 0xD0,
    SetResolutionMode = 0xAA,
    SetImagePlateType = 0xAE,
    /// <summary>
    /// Sets the image plate size.
    /// </summary>
    StartAcquisiton = 0xAF,
    SetNetworkSettings = 0x62,
    ResetDevice = 0xFD,
    HardwareResetNoAnswer = 0xFD,
    EraseLed = 0xD7,
    FlatfieldCorrection = 0xDE,
    /// <summary>
    /// Sent as alive subtype 253 (release the scanner).
    /// </summary>
    AbortBindingHost = 0xFD,
    TransmissionConf = 0x71,
    DisplayImage = 0x70,
    ErrorInit = 0xB0,
    /// <summary>
    /// Display settings (subcommands 0x08 brightness, 0x09 standby time, 0x0D standby on) share
    /// 0x70 with Standby and DisplayImage.
    /// </summary>
    SetSettings = 0x70,
    ClearDeviceErrors = 0xB4,
    GetMotorPositions = 0xD1,
    SetDefaultParamPageValues = 0xD2,
    SetLaser = 0xD3,
    SetLaserPower = 0xD4,
  }
}
