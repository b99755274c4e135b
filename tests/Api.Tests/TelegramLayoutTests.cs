/*
 * Checks telegram layouts byte for byte without a socket. Each Requests row builds a telegram
 * through a factory lambda, sends it via a MemoryDevice over the MemoryDriver, and compares the
 * captured request bytes. Each Answers row first loads canned answer bytes into the driver, sends
 * the request, and turns the parsed answer into a string through its read lambda. Rows hold
 * lambdas rather than telegrams, so every case builds its own. Error answers must raise
 * AcknowledgeException with the code in the message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using Obroria.Api.DentalScanner741;
using Obroria.Api.DentalScanner741.Communication.Telegrams;
using Obroria.Api.DentalScanner741.Exceptions;
using Obroria.DeviceCommunication;
using Xunit;

#pragma warning disable xUnit1026 // the row name only labels the test

namespace Api.Tests
{
    /// <summary>
    /// Telegram layouts against byte sequences written from the wire protocol: requests
    /// [type][sub] + payload (commands [03][00][cmd][sub?] + little-endian parameters), answers
    /// big-endian, command answers [03][00][cmd][ack] + payload, error answers [FF][ack].
    /// </summary>
    public class TelegramLayoutTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test case, so Request and Answer never carry over
        /// between rows.
        /// </summary>
        private readonly MemoryDriver _driver = new MemoryDriver();

        /// <summary>
        /// Packs one theory row for MemberData; the name only labels the case.
        /// </summary>
        private static object[] Row(string name, Func<TelegramBase> telegram, string hex)
        {
            return new object[] { name, telegram, hex };
        }

        /// <summary>
        /// Parameters are little-endian: ReadUserArea(250, 250) gives FA 00 then FA, and
        /// WrieUserArea's 1000 and 24 give E8 03 and 18, with its 3 data bytes padded by 21 zeros
        /// to 24. SetStandbyTimeout(600) gives 58 02, and port 6668 gives 0C 1A.
        /// SetFlatfieldCorrection(1, 2, 3) writes three IEEE doubles, with 1.0 as 00 00 00 00 00 00
        /// F0 3F. Requests without a payload, such as lock, are just [type][sub].
        /// </summary>
        public static IEnumerable<object[]> Requests => new[]
        {
            Row("alive", () => TelegramFactory.Alive(), "01 00"),
            Row("info", () => TelegramFactory.GetScannerInfo(), "01 01"),
            Row("host name", () => TelegramFactory.GetHostName(), "01 02"),
            Row("lock", () => TelegramFactory.LockScanner(), "01 FC"),
            Row("unlock", () => TelegramFactory.UnlockScanner(), "01 FD"),
            Row("set state scan", () => TelegramFactory.SetState(ScannerInternalState.ScanprocessMain), "03 00 A9 51 00"),
            Row("gain", () => TelegramFactory.SetGain(300), "03 00 AC 2C 01 01"),
            Row("resolution mode", () => TelegramFactory.SetResolution(ImagePlateResolutionMode.FastReadMode), "03 00 AA 01 00"),
            Row("plate type", () => TelegramFactory.SetImagePlateType(2), "03 00 AE 02"),
            Row("plate size", () => TelegramFactory.SetImagePlateSize(3), "03 00 AF 03"),
            Row("flat-field vector", () => TelegramFactory.SetFlatfieldCorrection(1, 2, 3), "03 00 DD 00 00 00 00 00 00 F0 3F 00 00 00 00 00 00 00 40 00 00 00 00 00 00 08 40"),
            Row("network", () => TelegramFactory.SetNetworkParameters(IPAddress.Parse("10.1.2.3"), IPAddress.Parse("255.255.0.0"), IPAddress.Parse("10.1.0.1"), 6668), "03 00 62 0A 01 02 03 FF FF 00 00 0A 01 00 01 0C 1A"),
            Row("pc name", () => TelegramFactory.SetHostName("PC"), "03 00 05 04 50 00 43 00"),
            Row("user area write", () => TelegramFactory.WrieUserArea(new byte[] { 1, 2, 3 }, 1000, 24), "03 00 B2 E8 03 18 01 02 03" + string.Concat(Enumerable.Repeat(" 00", 21))),
            Row("user area read", () => TelegramFactory.ReadUserArea(250, 250), "03 00 B3 FA 00 FA"),
            Row("button sensitivity get", () => TelegramFactory.GetButtonSensitivity(), "03 00 B1 04 00"),
            Row("brightness get", () => TelegramFactory.GetDisplayBacklightBrightness(), "03 00 B1 08 00"),
            Row("standby time get", () => TelegramFactory.GetStandbyTimeout(), "03 00 B1 09 00"),
            Row("brightness", () => TelegramFactory.SetDisplayBacklightBrightness(50), "03 00 70 08 32 00"),
            Row("standby time", () => TelegramFactory.SetStandbyTimeout(600), "03 00 70 09 58 02"),
            Row("standby on", () => TelegramFactory.SetDisplayStandbyOn(true), "03 00 70 0D 01"),
            Row("button sensitivity", () => TelegramFactory.SetButtonSensitivity(2), "03 00 71 04 02 00"),
            Row("proximity sensor on", () => TelegramFactory.SetProximityOn(true), "03 00 71 06 01"),
            Row("display page", () => TelegramFactory.DisplayImage(200), "03 00 70 10 C8 00"),
            Row("clear display", () => TelegramFactory.ClearDisplay(), "03 00 70 06 00 00 00"),
            Row("display led", () => TelegramFactory.SetDisplayLed(2), "03 00 70 03 02 00"),
            Row("clear device errors", () => TelegramFactory.ClearDeviceErrors(), "03 00 B4"),
            Row("patient data write", () => TelegramFactory.WritePatientData(new byte[] { 9, 8 }), "05 01 09 08"),
            Row("patient data clear", () => TelegramFactory.ClearPatientData(), "05 01"),
            Row("patient data read", () => TelegramFactory.ReadPatientData(), "05 02"),
            Row("image", () => TelegramFactory.GetImage(), "05 03"),
            Row("flat-field table", () => TelegramFactory.FlatFieldCorrection(), "05 06"),
            // crc 0x1139 = CRC-16-CCITT (init FFFF) over page .. key4 and the data
            Row("display page upload", () => TelegramFactory.UploadImage(5, new Point(1, 2), new Size(3, 4), true, false, new byte[] { 0xAA, 0xBB }, 1, 2, 3, 4),
                "07 01 00 00 05 00 01 00 02 00 03 00 04 00 01 00 02 00 00 00 01 00 02 00 03 00 04 00 39 11 00 00 AA BB"),
        };

        [Theory]
        [MemberData(nameof(Requests))]
        public void RequestIsSerialisedAsTheProtocolSays(string name, Func<TelegramBase> telegram, string expected)
        {
            // No answer is loaded into the driver here; only the bytes sent are checked.
            telegram().Send(new MemoryDevice(_driver));

            // Request is the array MemoryDriver.Exchange received, formatted by Hex.String for
            // comparison.
            Assert.Equal(expected, Hex.String(_driver.Request));
        }

        private static object[] Answer(string name, Func<TelegramBase> request, string answer, Func<TelegramBase, object> read, string expected)
        {
            return new object[] { name, request, answer, read, expected };
        }

        /// <summary>
        /// 10240 zero bytes, each with a leading space so the text can be appended to other hex
        /// strings.
        /// </summary>
        private static readonly string PatientBlock = string.Concat(Enumerable.Repeat(" 00", 10240));

        /// <summary>
        /// Answers are big-endian. In the alive row, 01 00 02 00 reads as 256x512, 01 2C as 300 and
        /// 7F 00 00 01 as 127.0.0.1. In the resolution row, 00 01 gives FastReadMode and 00 16
        /// gives 22. The doubles starting 3F E0, 3F F8 and C0 00 are 0.5, 1.5 and -2. The three B1
        /// rows follow the byte order their names give, so brightness 32 00 reads as 50 while
        /// standby 02 58 reads as 600. Strings take two bytes per character: 4E 00 31 00 is "N1".
        /// </summary>
        public static IEnumerable<object[]> Answers => new[]
        {
            Answer("alive", () => TelegramFactory.Alive(),
                "01 00 00 01 7F 00 00 01 00 02 00 03 00 15 00 01 00 02 00 01 01 00 02 00 01 2C 00 64 00 16 00 00 00 2A 00 32 00 01",
                t => { var a = (AliveAnswerTelegram)t; return $"{a.HostIp} {a.ErrorSource} {a.ErrorReason} {a.ScannerState} {a.KeyState} {a.ImagingPlateActualSize} {a.ImagingPlateType} {a.ImagingPlateSize.Width}x{a.ImagingPlateSize.Height} {a.Hv} {a.LaserPower} {a.Resolution} {a.ScanCount} {a.ProcessPercent} {a.ImageAvail}"; },
                "127.0.0.1 2 3 HostBound 1 2 1 256x512 300 100 22 42 50 1"),
            Answer("alive, no host", () => TelegramFactory.Alive(),
                "01 00 00 00 00 00 00 00 00 00 00 00 00 0B 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00",
                t => { var a = (AliveAnswerTelegram)t; return $"{a.HostConnected} {a.HostIp == null} {a.ScannerState}"; },
                "False True WaitForHostBindingWaitForInteraction"),
            Answer("info", () => TelegramFactory.GetScannerInfo(),
                "01 01 00 2A 00 07 00 01 00 00 00 00 00 05 01 02 03 04 05 06 07 08 00 FF 4E 00 31 00",
                t => { var a = (GetScannerInfoAnswerTelegram)t; return $"{a.SerialNumber} {a.InstrumenType} {a.VendorId} {a.ScanCounter} {a.MainFirmwareVersion} {a.FpgaVersion} {a.HardwareInfo} {a.ClientName}"; },
                "42 7 1 5 1.2.3.4 5.6.7.8 255 N1"),
            Answer("host name", () => TelegramFactory.GetHostName(), "01 02 50 00 43 00",
                t => ((GetHostNameAnswerTelegram)t).HostName, "PC"),
            Answer("error state (A8)", () => TelegramFactory.GetErrorState(), "03 00 A8 00 00 00 00 03 00 04 00 05",
                t => { var a = (GetErrorStateAnswerTelegram)t; return $"{a.ErrorSource} {a.ErrorReason} {a.InitialistionErrorNumber}"; }, "3 4 5"),
            Answer("resolution", () => TelegramFactory.GetResolution(), "03 00 AB 00 00 01 00 16 00 03",
                t => { var a = (GetResolutionAnswerTelegram)t; return $"{a.ResolutionMode} {a.Resolution} {a.PixelClockDivisor}"; }, "FastReadMode 22 3"),
            Answer("flat-field vector", () => TelegramFactory.GetFlatfieldCorrection(),
                "03 00 DE 00 3F E0 00 00 00 00 00 00 3F F8 00 00 00 00 00 00 C0 00 00 00 00 00 00 00",
                t => { var a = (GetFlatfieldCorrectionAnswerTelegram)t; return $"{a.Shift} {a.A} {a.B}"; }, "0.5 1.5 -2"),
            Answer("button sensitivity (BE)", () => TelegramFactory.GetButtonSensitivity(), "03 00 B1 00 B1 00 00 02",
                t => ((GetButtonSensitivityAnswerTelegram)t).KeySensitivity, "2"),
            Answer("brightness (LE)", () => TelegramFactory.GetDisplayBacklightBrightness(), "03 00 B1 00 B1 00 32 00",
                t => ((GetDisplayBacklightBrightnessAnswerTelegram)t).Brightness, "50"),
            Answer("standby time (BE)", () => TelegramFactory.GetStandbyTimeout(), "03 00 B1 00 B1 00 02 58",
                t => ((GetDisplayStandbyTimeAnswerTelegram)t).StandbyTime, "600"),
            Answer("user area", () => TelegramFactory.ReadUserArea(0, 24), "03 00 B3 00 00 00 01 02 03",
                t => Hex.String(((ReadUserAreaAnswerTelegram)t).UserData), "01 02 03"),
            Answer("patient data", () => TelegramFactory.ReadPatientData(), "05 02 01 02",
                t => Hex.String(((ReadPatientDataAnswerTelegram)t).Data), "01 02"),
            Answer("image", () => TelegramFactory.GetImage(), "05 03 00 02 00 01 16 01 02 01" + PatientBlock + " 12 34 AB CD",
                t => { var a = (GetImageAnswerTelegram)t; return $"{a.Size.Width}x{a.Size.Height} {a.Resolution} {a.ImagePlateSize} {a.IpType} {a.Valid} {a.Data[0]:X4} {a.Data[1]:X4}"; },
                "2x1 22 PlateSize1 2 True 1234 ABCD"),
            Answer("flat-field table", () => TelegramFactory.FlatFieldCorrection(),
                "05 06 00 00 00 2A 00 00 00 01" + string.Concat(Enumerable.Repeat(" 00", 32)) + " 3F F0 00 00 00 00 00 00 40 00 00 00 00 00 00 00 07 08 09",
                t => { var f = ((ReadFlatFieldCorrectionAnswerTelegram)t).FlatFieldCorrection; return $"{f.SerialNumber} {f.FlatfieldCorrVersion} {f.MinRange} {f.MaxRange} {Hex.String(f.CorrectionBufferBytes)}"; },
                "42 1 1 2 07 08 09"),
            // a command answer without an acknowledge byte reads as acknowledge 0
            Answer("command answer without acknowledge", () => TelegramFactory.SetState(ScannerInternalState.Erase), "03 00 A9",
                t => (byte)((CommandAnswerTelegram)t).Acknowledge, "0"),
        };

        [Theory]
        [MemberData(nameof(Answers))]
        public void AnswerIsParsedAsTheProtocolSays(string name, Func<TelegramBase> request, string answer, Func<TelegramBase, object> read, string expected)
        {
            // In the image row, the 10240-byte patient block lies between the header fields and
            // the pixel words, which read as 0x1234 and 0xABCD. In the flat-field table row, the
            // bytes left after min 1.0 and max 2.0, 07 08 09, become the correction buffer.
            _driver.Answer = Hex.Bytes(answer);

            var received = request().Send(new MemoryDevice(_driver));

            // Convert.ToString with the invariant culture formats values a lambda returns as
            // non-strings, such as the byte 0 or the int 50, the same way on every machine.
            Assert.Equal(expected, Convert.ToString(read(received), System.Globalization.CultureInfo.InvariantCulture));
        }

        [Theory]
        [InlineData("FF FD", "Argument out of range. (#253)")]
        [InlineData("FF FB", "Device not Captured. (#251)")]
        [InlineData("03 00 A8 0D", "The device is busy. (#13)")]
        public void ErrorAnswerRaisesAcknowledgeException(string answer, string message)
        {
            // Error answers are [FF][ack]: FD is 253 and FB is 251, each shown as "(#code)" in the
            // message. A command answer 03 00 A8 with the nonzero acknowledge 0D raises as well,
            // with #13.
            _driver.Answer = Hex.Bytes(answer);

            // MemoryDriver hands back the canned answer whatever the request, so the answer row
            // alone decides the exception.
            var error = Assert.Throws<AcknowledgeException>(() => TelegramFactory.GetState().Send(new MemoryDevice(_driver)));

            Assert.Equal(message, error.Message);
        }
    }
}
