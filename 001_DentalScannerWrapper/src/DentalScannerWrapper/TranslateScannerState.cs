/*
 * Turns a ScannerState from the scanner API into display text taken from the wrapper's string
 * resources. The single static method keeps no state, and the text it returns comes from resource
 * properties rather than literals, except for the fallback at the end.
 */
using System.Windows.Forms;
using Obroria.Api.DentalScanner741;

namespace DentalScannerWrapper
{
	internal class TranslateScannerState
	{
		/// <summary>
		/// A single switch returns straight out of each case; two states share one key, so the
		/// mapping is not one-to-one.
		/// </summary>
		public static string ScannerStateToString(ScannerState state)
		{
			switch (state)
			{
				case ScannerState.NotAvailable:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_NOT_AVAILABLE;

				case ScannerState.Erasing:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_ERASING;

				case ScannerState.MovingToCleaningPosition:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_MOVETO_CLEANPOS;

				case ScannerState.Error:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_ERROR;

				case ScannerState.Cleaning:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_CLEANING;

				case ScannerState.Unloading:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_UNLOADING;

				case ScannerState.ImagePlateTypeSelectionFailure:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_PLATE_TYPE_SELECTION_ERROR;

				case ScannerState.ImagePlateOrientationFailure:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_PLATE_ORIENTATION_ERROR;

				case ScannerState.ReadyForScanning:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_READY_FOR_SCANNING;

				// The busy waiting state is shown as the tray moving out, and the plain waiting
				// state below as the tray being open.
				case ScannerState.WaitingForImagePlateBusy:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_TRAY_MOVING_OUT;

				case ScannerState.WaitingForImagePlate:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_TRAY_OPEN;

				case ScannerState.Locked:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_LOCKED;

				case ScannerState.Scanning:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_SCANNING;

				case ScannerState.Initialization:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_INIT;

				case ScannerState.LostImageFound:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_LOST_IMAGE_FOUND;

				case ScannerState.HaveAImage:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_HAVE_IMAGE;

				case ScannerState.ScanCompleted:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_SCAN_COMPLETED;

				// The five firmware update states map to FIRMWARE_DOWNLOAD keys in update order;
				// Verify shows the reading-back text and Passed the reading-success text.
				case ScannerState.FirmwareUpdateStarted:
					return DentalScannerWrapper.Resources.StringResource.FIRMWARE_DOWNLOAD_STARTED;

				case ScannerState.FirmwareUpdateFlashErase:
					return DentalScannerWrapper.Resources.StringResource.FIRMWARE_DOWNLOAD_ERASING;

				case ScannerState.FirmwareUpdateProgramming:
					return DentalScannerWrapper.Resources.StringResource.FIRMWARE_DOWNLOAD_PROGRAMMING;

				case ScannerState.FirmwareUpdateVerify:
					return DentalScannerWrapper.Resources.StringResource.FIRMWARE_DOWNLOAD_READING_BACK;

				case ScannerState.FirmwareUpdatePassed:
					return DentalScannerWrapper.Resources.StringResource.FIRMWARE_DOWNLOAD_READING_SUCCESS;

				// FilterError reuses the general error text, so users see the same message for it
				// as for Error.
				case ScannerState.FilterError:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_ERROR;

				case ScannerState.Ready:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_READY;
			}

			// Reached for any value without a case, for example an integer cast to ScannerState
			// outside the listed members; this text is a fixed English literal and is not
			// localized.
			return "Unknown state";
		}
	}
}
