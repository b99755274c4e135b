/*
 * Numeric states of the scanner's internal state machine, grouped by range: host binding 10–31,
 * scan process 50–91, erase 110–118, unload 120, cleaning 130–132, firmware download 200–211, test
 * moves 214–223, errors 240–242, then Menu and StatemachineSuspended at 254 and 255.
 */
namespace Obroria.Api.DentalScanner741
{
  internal enum ScannerInternalState
  {
    /// <summary>
    /// Undefined (-1) and NoResponse (500) lie outside 0–255 and do not fit in one byte. The
    /// default int underlying type is what lets them exist.
    /// </summary>
    Undefined                                 =  -1,
    None                                      =   0,
    /// <summary>
    /// Values are explicit and have gaps. A member added without a number takes the previous value
    /// plus one, so one inserted after RetractSlider would get 5 and alias Dispatch.
    /// </summary>
    Initialization                            =   1,
    RetractSlider                             =   4,
    Dispatch                                  =   5,
    /// <summary>
    /// Many states come in pairs: a ShowMessage value followed by a WaitForInteraction or plain
    /// state one higher, as in 10/11, 20/21 and 30/31.
    /// </summary>
    WaitForHostBindingShowMessage             =  10,
    WaitForHostBindingWaitForInteraction      =  11,
    HostBoundShowMessage                      =  20,
    HostBound                                 =  21,
    HostlostShowmessage                       =  30,
    HostlostWaitforinteraction                =  31,
    ScanprocessMoveToLoadingPosition          =  50,
    ScanprocessLoadImagePlate                 =  60,
    ScanprocessWaitforImagePlateInteraction   =  70,
    ScanprocessReady                          =  79,
    ImagePlateOrientationCheck                =  80,
    ScanprocessMain                           =  81,
    ImagePlateTypeSelectionFailureShowMessage =  82,
    ImagePlateTypeSelectionFailureWaitForInteraction     = 83,
    ImagePlateOrientationShowMessage          = 84,
    ImagePlateOrientationWaitForInteraction   =  85,
    ScanprocessCompleteShowMessageHostLost    =  87,
    ScanprocessCompleteWaitForInteraction     =  90,
    ScanprocessCompleteWaitForInteractionHostLost= 91,
    Erase                                     = 110,
    EraseErrorShowMessage                     = 115,
    EraseErrorWaitForInteraction              = 116,
    ErasePhysicallyWaitforinteraction         = 117,
    EraseImageram                             = 118,
    UnloadImagePlate                          = 120,
    Cleaning                                  = 130,
    CleaningWaitForInteraction                = 131,
    CleaningRetractSlider                     = 132,
    /// <summary>
    /// Each firmware download step pairs an even ShowMessage value with the odd step after it, from
    /// 200/201 through 210/211.
    /// </summary>
    FirmwaredownloadStartedShowMessage        = 200,
    FirmwaredownloadStarted                   = 201,
    FirmwaredownloadFlashEraseShowMessage     = 202,
    FirmwaredownloadFlashErase                = 203,
    FirmwaredownloadProgrammingShowMessage    = 204,
    FirmwaredownloadProgramming               = 205,
    FirmwaredownloadVerifyShowMessage         = 206,
    FirmwaredownloadVerify                    = 207,
    FirmwaredownloadPassedShowMessage         = 208,
    FirmwaredownloadPassed                    = 209,
    FirmwaredownloadFailedShowMessage         = 210,
    FirmwaredownloadFailed                    = 211,
    TestmodeDelay                             = 214,
    Testmove1                                 = 215,
    Testmove2                                 = 216,
    Testmove3                                 = 217,
    Testmove4                                 = 218,
    Testmove5                                 = 219,
    Testmove6                                 = 220,
    Testmove7                                 = 221,
    Testmove8                                 = 222,
    Testmove9                                 = 223,
    ErrorBreakerror                           = 240,
    ErrorIniterror                            = 241,
    ErrorWaitForInteraction                   = 242,
    Menu                                      = 254,
    StatemachineSuspended                     = 255,
    NoResponse                                = 500,
  }
}
