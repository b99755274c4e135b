using System.Windows.Forms;
using Obroria.Api.DentalScanner741;

namespace DentalScannerWrapper
{
	/// <summary>
	/// Maps each scanner state to a localized display string from the string resources, so the text
	/// follows the resource culture in effect when called.
	/// </summary>
	internal class TranslateScannerState
	{
		/// <summary>
		/// Every known state returns a resource string; any state not listed falls through to a
		/// fixed English text that is not localized.
		/// </summary>
		public static string ScannerStateToString(ScannerState state)
		{
			switch (state)
			{
				case ScannerState.SCANNER_NOT_AVAILABLE:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_NOT_AVAILABLE;

				case ScannerState.SCANNER_ERASING:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_ERASING;

				case ScannerState.SCANNER_MOVETO_CLEANPOS:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_MOVETO_CLEANPOS;

				case ScannerState.SCANNER_ERROR:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_ERROR;

				case ScannerState.SCANNER_CLEANING:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_CLEANING;

				case ScannerState.SCANNER_UNLOADING:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_UNLOADING;

				case ScannerState.SCANNER_PLATE_TYPE_SELECTION_ERROR:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_PLATE_TYPE_SELECTION_ERROR;

				case ScannerState.SCANNER_PLATE_ORIENTATION_ERROR:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_PLATE_ORIENTATION_ERROR;

				case ScannerState.SCANNER_READY_FOR_SCANNING:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_READY_FOR_SCANNING;

				case ScannerState.SCANNER_TRAY_MOVING_OUT:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_TRAY_MOVING_OUT;

				case ScannerState.SCANNER_TRAY_OPEN:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_TRAY_OPEN;

				case ScannerState.SCANNER_LOCKED:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_LOCKED;

				case ScannerState.SCANNER_SCANNING:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_SCANNING;

				case ScannerState.SCANNER_INIT:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_INIT;

				case ScannerState.SCANNER_LOST_IMAGE_FOUND:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_LOST_IMAGE_FOUND;

				case ScannerState.SCANNER_HAVE_IMAGE:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_HAVE_IMAGE;

				case ScannerState.SCANNER_SCAN_COMPLETED:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_SCAN_COMPLETED;

				case ScannerState.FIRMWARE_DOWNLOAD_STARTED:
					return DentalScannerWrapper.Resources.StringResource.FIRMWARE_DOWNLOAD_STARTED;

				case ScannerState.FIRMWARE_DOWNLOAD_ERASING:
					return DentalScannerWrapper.Resources.StringResource.FIRMWARE_DOWNLOAD_ERASING;

				case ScannerState.FIRMWARE_DOWNLOAD_PROGRAMMING:
					return DentalScannerWrapper.Resources.StringResource.FIRMWARE_DOWNLOAD_PROGRAMMING;

				case ScannerState.FIRMWARE_DOWNLOAD_READING_BACK:
					return DentalScannerWrapper.Resources.StringResource.FIRMWARE_DOWNLOAD_READING_BACK;

				case ScannerState.FIRMWARE_DOWNLOAD_READING_SUCCESS:
					return DentalScannerWrapper.Resources.StringResource.FIRMWARE_DOWNLOAD_READING_SUCCESS;

				// The filter error shares the general error text, so the user sees no difference
				// between the two.
				case ScannerState.SCANNER_ERROR_FILTER:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_ERROR;

				case ScannerState.SCANNER_READY:
					return DentalScannerWrapper.Resources.StringResource.SCANNER_READY;
			}

			// Reached for states added to the enum later or for cast integer values; adding a
			// state needs a new case and a resource entry.
			return "Unknown state";
		}
	}
}
