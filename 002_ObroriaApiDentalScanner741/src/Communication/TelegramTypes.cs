/*
 * Defines byte constants for the type and subtype fields of scanner telegrams; the nonzero types
 * are odd values from 1 to 7.
 */
namespace Obroria.Api.DentalScanner741.Communication
{
    internal class TelegramTypes
    {
        #region Types

        public const byte TypeNone = 0;

        public const byte TypeGetalive = 1;

        public const byte TypeUsertelegramm = 3;

        public const byte TypeImage = 5;

        public const byte TypePicture = 7;

        #endregion Types

        #region Subtypes

        public const byte SubtypeGetAliveState = 0;

        public const byte SubtypeGetScannerInfo = 1;

        public const byte SubtypeGetHostName = 2;

        /// <summary>
        /// The binding-host and abort subtypes occupy 251 to 254, the top of the byte range.
        /// </summary>
        public const byte SubtypeCaptureBindingHost = 251;

        public const byte SubtypeLockBindingHost = 252;

        public const byte SubtypeAbortBindingHost = 253;

        public const byte SubtypeAbortCmd = 254;

        /// <summary>
        /// Subtype values overlap: SubtypeGetScannerInfo, SubtypeSetInfo and SubtypeWrite are all
        /// 1, and several constants are 0, so a subtype byte alone cannot tell them apart.
        /// </summary>
        public const byte SubtypeSetInfo = 1;

        public const byte SubtypeGetInfo = 2;

        public const byte SubtypeGetImage = 3;

        public const byte SubtypeGetRaw = 4;

        public const byte SubtypeSetGaincorrection = 5;

        public const byte SubtypeGetGaincorrection = 6;

        public const byte SubtypeNone = 0;

        public const byte SubtypeRead = 0;

        public const byte SubtypeWrite = 1;

        #endregion Subtypes
    }
}
