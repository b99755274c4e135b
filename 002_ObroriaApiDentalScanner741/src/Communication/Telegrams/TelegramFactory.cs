/*
 * Builds each scanner telegram through a static method that returns a fresh instance, so callers
 * never share telegram objects and the factory keeps no state. Most methods pass their arguments
 * straight to the telegram constructor; a few narrow or convert them first, as noted on those
 * methods. The returned telegram then writes its own fields in its SerializeCore override, after
 * whatever the base class writes.
 */
using System.Drawing;
using System.Linq;
using System.Net;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal static class TelegramFactory
    {
        public static GetErrorStateTelegram GetErrorState()
        {
            return new GetErrorStateTelegram();
        }

        #region state

        public static GetStateTelegram GetState()
        {
            return new GetStateTelegram();
        }

        public static SetStateTelegram SetState(ScannerInternalState state)
        {
            return new SetStateTelegram(state);
        }

        #endregion state

        #region version

        public static GetVersionTelegram GetVersion()
        {
            return new GetVersionTelegram();
        }

        #endregion version

        #region info

        public static GetScannerInfoTelegram GetScannerInfo()
        {
            return new GetScannerInfoTelegram();
        }

        #endregion info

        #region alive

        public static AliveTelegram Alive()
        {
            return new AliveTelegram();
        }

        #endregion alive

        #region image

        public static GetImageTelegram GetImage()
        {
            return new GetImageTelegram();
        }

        #endregion image

        #region HostName

        public static SetHostNameTelegram SetHostName(string name)
        {
            return new SetHostNameTelegram(name);
        }

        public static SetClientNameTelegram SetClientName(string name)
        {
            return new SetClientNameTelegram(name);
        }

        public static GetHostNameTelegram GetHostName()
        {
            return new GetHostNameTelegram();
        }

        #endregion HostName

        #region resolution

        public static GetResolutionTelegram GetResolution()
        {
            return new GetResolutionTelegram();
        }

        public static SetResolutionTelegram SetResolution(ImagePlateResolutionMode resolutionMode)
        {
            return new SetResolutionTelegram(resolutionMode);
        }

        #endregion resolution

        #region param

        /// <summary>
        /// The location is an EEPROM word index: WriteEepromTelegram doubles it on the wire, so
        /// location 5 goes out as 10, and sends the value most significant byte first.
        /// </summary>
        public static WriteEepromTelegram WriteEepromParam(ushort location, ushort value)
        {
            return new WriteEepromTelegram(location, value);
        }

        public static ReadEepromTelegram ReadEepromParam(ushort location)
        {
            return new ReadEepromTelegram(location);
        }

        /// <summary>
        /// Unlike the EEPROM variant, WriteParamTelegram sends the location unchanged and counts
        /// values rather than bytes.
        /// </summary>
        public static WriteParamTelegram WriteRamParam(ushort location, ushort value)
        {
            return new WriteParamTelegram(location, value);
        }

        public static ReadParamTelegram ReadRamParam(ushort location)
        {
            return new ReadParamTelegram(location);
        }

        public static ReadParamPageFromEepromTelegram ReadParamPageFromEeprom()
        {
            return new ReadParamPageFromEepromTelegram();
        }

        public static WriteParamPageToEepromTelegram WriteParamPageToEeprom()
        {
            return new WriteParamPageToEepromTelegram();
        }

        #endregion param

        #region reset device

        public static ResetDeviceTelegram ResetDevice()
        {
            return new ResetDeviceTelegram();
        }

        #endregion reset device

        #region ip state

        public static ResetIPStateTelegram ResetIPState()
        {
            return new ResetIPStateTelegram();
        }

        #endregion ip state

        #region lock & unlock

        public static LockScannerTelegram LockScanner()
        {
            return new LockScannerTelegram();
        }

        /// <summary>
        /// UnlockScannerTelegram sends a CmdTelegram whose subtype is the AbortBindingHost command
        /// byte and expects an AliveAnswerTelegram back.
        /// </summary>
        public static UnlockScannerTelegram UnlockScanner()
        {
            return new UnlockScannerTelegram();
        }

        #endregion lock & unlock

        #region gain

        public static SetGainTelegram SetGain(int hv)
        {
            return new SetGainTelegram(hv);
        }

        /// <summary>
        /// Builds a GetGainTelegram; this factory has no separate erasing-speed telegram.
        /// </summary>
        public static GetGainTelegram GetErasingSpeed()
        {
            return new GetGainTelegram();
        }

        #endregion gain

        #region flatfield correction

        /// <summary>
        /// The three doubles are passed through unchanged; no range check happens here.
        /// </summary>
        public static SetFlatfieldCorrectionTelegram SetFlatfieldCorrection(double shift, double a, double b)
        {
            return new SetFlatfieldCorrectionTelegram(shift, a, b);
        }

        public static GetFlatfieldCorrectionTelegram GetFlatfieldCorrection()
        {
            return new GetFlatfieldCorrectionTelegram();
        }

        #endregion flatfield correction

        #region image plate type
        /// <summary>
        /// The int is cast to byte, which in the default unchecked context keeps only the low 8
        /// bits: 300 becomes 44 and -1 becomes 255.
        /// </summary>
        public static SetImagePlateTypeTelegram SetImagePlateType(int value)
        {
            return new SetImagePlateTypeTelegram((byte)value);
        }
        #endregion image plate type

        #region image plate size
        /// <summary>
        /// Same byte cast as SetImagePlateType, so values above 255 wrap.
        /// </summary>
        public static SetImagePlateSizeTelegram SetImagePlateSize(int value)
        {
            return new SetImagePlateSizeTelegram((byte)value);
        }
        #endregion image plate size

        #region patient data
        public static ReadPatientDataTelegram ReadPatientData()
        {
            return new ReadPatientDataTelegram();
        }

        /// <summary>
        /// WritePatientDataTelegram ignores an empty array and keeps its own empty default, rejects
        /// more than 10240 bytes with ArgumentException, and a null array fails when its Length is
        /// read.
        /// </summary>
        public static WritePatientDataTelegram WritePatientData(byte[] data)
        {
            return new WritePatientDataTelegram(data);
        }

        public static ClearDisplayTelegram ClearDisplay()
        {
            return new ClearDisplayTelegram();
        }

        /// <summary>
        /// All ten arguments are forwarded unchanged and in the same order.
        /// </summary>
        public static UploadImageTelegram UploadImage(int pageNo, Point position, Size size, bool isCompressed, bool showdirectly, byte[] imageData, short key1, short key2,
            short key3, short key4)
        {
            return new UploadImageTelegram(pageNo, position, size, isCompressed, showdirectly, imageData, key1, key2, key3, key4);
        }

        public static DisplayImageTelegram DisplayImage(int page)
        {
            return new DisplayImageTelegram(page);
        }

        public static SetDisplayStandbyTelegram SetStandbyTimeout(ushort time)
        {
            return new SetDisplayStandbyTelegram(time);
        }

        public static GetDisplayStandbyTimeTelegram GetStandbyTimeout()
        {
            return new GetDisplayStandbyTimeTelegram();
        }

        public static SetDisplayBacklightBrightnessTelegram SetDisplayBacklightBrightness(ushort value)
        {
            return new SetDisplayBacklightBrightnessTelegram(value);
        }

        public static GetDisplayBacklightBrightnessTelegram GetDisplayBacklightBrightness()
        {
            return new GetDisplayBacklightBrightnessTelegram();
        }

        /// <summary>
        /// The int value is passed on unchanged; the telegram decides how it is encoded.
        /// </summary>
        internal static SetDisplayLedTelegram SetDisplayLed(int value)
        {
            return new SetDisplayLedTelegram(value);
        }

        internal static SetButtonSensitivityTelegram SetButtonSensitivity(ushort value)
        {
            return new SetButtonSensitivityTelegram(value);
        }

        internal static GetButtonSensitivityTelegram GetButtonSensitivity()
        {
            return new GetButtonSensitivityTelegram();
        }

        internal static SetDisplayStandbyOnTelegram SetDisplayStandbyOn(bool value)
        {
            return new SetDisplayStandbyOnTelegram(value);
        }

        internal static SetBuzzerOnTelegram SetBuzzerOn(bool onOff)
        {
            return new SetBuzzerOnTelegram(onOff);
        }

        internal static SetProximityOnTelegram SetProximityOn(bool onOff)
        {
            return new SetProximityOnTelegram(onOff);
        }

        internal static SetKeyboardOnTelegram SetKeyboardOn(bool onOff)
        {
            return new SetKeyboardOnTelegram(onOff);
        }

        /// <summary>
        /// Builds the same SetProximityOnTelegram as SetProximityOn, so both methods have identical
        /// effect.
        /// </summary>
        internal static SetProximityOnTelegram SetProximetySensorOn(bool onOff)
        {
            return new SetProximityOnTelegram(onOff);
        }

        internal static SetNetworkParametersTelegram SetNetworkParameters(IPAddress address, IPAddress mask, IPAddress gateway, ushort port)
        {
            return new SetNetworkParametersTelegram(address, mask, gateway, port);
        }

        /// <summary>
        /// Uses the three-argument UntypedTelegram constructor, so no telegram ID is set. The list
        /// is stored, not copied, and only enumerated during serialization, so changes made to it
        /// before sending end up in the payload.
        /// </summary>
        internal static UntypedTelegram Untyped(TelegramType telegramType, byte subtype, System.Collections.Generic.List<byte> bytes)
        {
            return new UntypedTelegram(telegramType, subtype, bytes);
        }

        #endregion patient data

        public static ClearPatientDataTelegram ClearPatientData()
        {
            return new ClearPatientDataTelegram();
        }

        public static ClearDeviceErrorsTelegram ClearDeviceErrors()
        {
            return new ClearDeviceErrorsTelegram();
        }

        /// <summary>
        /// The length byte becomes a TelegramLength and sets the block size: userArea may not be
        /// longer than it (ArgumentOutOfRangeException), and a shorter array is padded with zero
        /// bytes, so 5 bytes at length 8 send 3 trailing zeros.
        /// </summary>
        public static WriteUserAreaTelegram WrieUserArea(byte[] userArea, ushort offset, byte length)
        {
            return new WriteUserAreaTelegram(userArea, offset, (TelegramLength)length);
        }

        /// <summary>
        /// Same byte to TelegramLength cast as WrieUserArea; the offset is passed on unchanged.
        /// </summary>
        public static ReadUserAreaTelegram ReadUserArea(ushort offset, byte length)
        {
            return new ReadUserAreaTelegram(offset, (TelegramLength)length);
        }

        /// <summary>
        /// SerialNumber, BufferSize and FlatfieldCorrVersion are cast from int to ushort, keeping
        /// the low 16 bits, so 70000 becomes 4464. BufferSize is the count of
        /// CorrectionBufferBytes, and ToArray copies those bytes, so later changes to the
        /// collection do not reach the telegram.
        /// </summary>
        public static WriteFlatFieldCorrectionAnswerTelegram WrieFlatFieldCorrection(FlatFieldCorrection value)
        {
            return new WriteFlatFieldCorrectionAnswerTelegram((ushort)value.SerialNumber,
                value.MinRange,
                value.MaxRange,
                (ushort)value.BufferSize,
                (ushort)value.FlatfieldCorrVersion,
                value.CorrectionBufferBytes.ToArray());
        }

        public static ReadFlatFieldCorrectionTelegram FlatFieldCorrection()
        {
            return new ReadFlatFieldCorrectionTelegram();
        }
    }
}
