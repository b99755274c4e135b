/*
 * Decodes the scanner's answer to a command and turns an acknowledge other than OK into an
 * AcknowledgeException. Deserialization first copies the incoming bytes and lets the base class
 * consume type and subtype. It then inspects the copy to choose the acknowledge code, and for
 * command-type answers drops the next two bytes so that derived answers start at their own
 * payload. Only CheckTelegram reports a failure; deserializing never throws for a bad acknowledge.
 */
using System.Collections.Generic;
using Obroria.Api.DentalScanner741.Exceptions;

namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    internal class CommandAnswerTelegram : DentalScannerAnswerTelegram
    {
        public int CommandLength { get; set; }

        /// <summary>
        ///     Default constructor
        /// </summary>
        public CommandAnswerTelegram()
        {
        }

        /// <summary>
        /// Answer for a plain command: Type is Command, subtype 0 and SubCommand null.
        /// </summary>
        internal CommandAnswerTelegram(DentalScannerCommand command)
            : this(command, null)
        {
        }

        private CommandAnswerTelegram(DentalScannerCommand command, byte? subcommand)
            : base(TelegramType.Command, 0)
        {
            Command = command;
            SubCommand = subcommand;
        }

        protected CommandAnswerTelegram(TelegramType type, byte subtype)
            : base(type, subtype)
        {
        }

        public DentalScannerCommand Command { get; protected set; }

        public byte? SubCommand { get; protected set; }

        public TelegramAcknowledge Acknowledge { get; set; }

        protected override ByteOrder DefaultByteOrder => ByteOrder.BigEndian;

        /// <summary>
        /// Set only when the answer's first byte is 255, and then to that byte.
        /// </summary>
        public byte Header { get; set; }

        /// <summary>
        /// Holds the second byte of an answer that starts with 255; otherwise it keeps its earlier
        /// value, which the final fallback uses as Acknowledge.
        /// </summary>
        public byte ErrorCode { get; set; }

        /// <summary>
        /// The base writes type and subtype first, then this method adds the command byte and the
        /// acknowledge byte.
        /// </summary>
        protected override void SerializeCore(Queue<byte> data)
        {
            base.SerializeCore(data);

            Enqueue(data, (byte) Command);
            Enqueue(data, (byte)Acknowledge);
        }

        protected override void DeserializeCore(Queue<byte> data)
        {
            // The copy is taken before the base consumes bytes, so the checks below see the answer
            // from its first byte.
            Queue<byte> dataTemp = new Queue<byte>(data);

            base.DeserializeCore(data);

            // A leading 255 marks an error answer, whose second byte is the acknowledge code.
            if (dataTemp.ToArray()[0] == 255)
            {
                Header = DequeueByte(dataTemp);
                ErrorCode = DequeueByte(dataTemp);
                Acknowledge = (TelegramAcknowledge)ErrorCode;
            }
            else if (dataTemp.ToArray()[0] == 3 && dataTemp.Count > 3 && dataTemp.ToArray()[3] > 0)
            {
                // For an answer starting with 3 whose fourth byte is nonzero, that byte is the
                // acknowledge; e.g. 03 00 cmd 07 gives 7. A zero fourth byte falls through to the
                // else branch.
                Acknowledge = (TelegramAcknowledge)dataTemp.ToArray()[3];
            }
            else
                Acknowledge = (TelegramAcknowledge)ErrorCode ;

            // A command answer [3][0][cmd][ack]: the command and acknowledge bytes are consumed
            // here, the answer classes read the payload after them.
            if (Type == TelegramType.Command)
            {
                // Stops early when fewer than two bytes remain, so a short answer does not fail
                // here.
                for (var i = 0; i < 2 && data.Count > 0; i++)
                {
                    DequeueByte(data);
                }
            }
        }

        /// <summary>
        /// Returns quietly on OK; otherwise it throws with the matching text plus "(#n)", where n
        /// is the acknowledge byte. Values not listed get "Unknown error".
        /// </summary>
        public override void CheckTelegram()
        {
            if (Acknowledge == TelegramAcknowledge.OK)
            {
                return;
            }

            string error;

            switch (Acknowledge)
            {
                case TelegramAcknowledge.Failed1:
                    error = "Function failed 1.";
                    break;

                case TelegramAcknowledge.Failed2:
                    error = "Function failed 2.";
                    break;

                case TelegramAcknowledge.DeviceIsBusy:
                    error = "The device is busy.";
                    break;

                case TelegramAcknowledge.Timeout:
                    error = "Last action timed out.";
                    break;

                case TelegramAcknowledge.Unknown:
                    error = "Unknown command.";
                    break;

                case TelegramAcknowledge.NumberOfParameterError:
                    error = "Wrong number of arguments.";
                    break;

                case TelegramAcknowledge.ParameterValueError:
                    error = "Argument out of range.";
                    break;

                case TelegramAcknowledge.WrongTCPBlockLength:
                    error = "Wrong TCP Block length.";
                    break;

                case TelegramAcknowledge.ScannerNotCaptured:
                    error = "Device not Captured.";
                    break;

                case TelegramAcknowledge.TCPReceivedUserTelegram:
                    error = "Wrong received TCP user telegram.";
                    break;

                case TelegramAcknowledge.FirmwareDownloadVerification:
                    error = "Firmware download verification error.";
                    break;

                case TelegramAcknowledge.PatientDataNotErased:
                    error = "Patient data not erased.";
                    break;

                case TelegramAcknowledge.TypeNotDefined:
                    error = "The type is not defined.";
                    break;

                case TelegramAcknowledge.SubTypeNotDefind:
                    error = "The sub type is not defined.";
                    break;

                case TelegramAcknowledge.DisplayPageFlashWrong:
                    error = "F4 wrong Order while sending FLASH Screens";
                    break;

                default:
                    error = "Unknown error";
                    break;
            }

            throw new AcknowledgeException($"{error} (#{(byte) Acknowledge})");
        }
    }
}
