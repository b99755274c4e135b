/*
 * Requests the stored flat-field correction on the image channel with the ReadFlatfieldCorrection
 * subtype; ReadFlatFieldCorrectionAnswerTelegram parses the reply.
 */
namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
    class ReadFlatFieldCorrectionTelegram : DentalScannerSendTelegram<ReadFlatFieldCorrectionAnswerTelegram>
    {
        #region Constructors

        public ReadFlatFieldCorrectionTelegram(): base(TelegramType.ImageChannel, (byte)FlatfieldCorrectionSubCommand.ReadFlatfieldCorrection)
        {}

        #endregion

        

    }
}
