namespace Obroria.Api.DentalScanner741.Communication.Telegrams
{
	/*
	 State transitions
	 =================
	 - The StartActiveStateDevelopment command is allowed within 
		the startup time window only    (30sec)
	 - The ResetActiveState and ErrorActiveState are allowed within the "Active" state only
	 - StartActiveStateHousekeeping is allowed within the "Active" state only
	 - ResetActiveState is allowed within the "ActiveState 'Feeding'" state only


	 State              Command
	 -----------------------------------
	 NotStartedState    -
 
	 StartupState       Init

						OTHER COMMANDS WILL CAUSE A
						ErrorStateHousekeeping!
									  
	 ActiveState        StartActiveStateHousekeeping
						-> do some isochronous tasks (read position of the lever, battery level, ...)
						ResetActiveState
						-> reset the lever watchdog, provide the lamp on period

	 ActiveStateFeeding ResetActiveState
						-> reset the lever watchdog, provide the lamp on period, for the housekeeping 
						   phase

	 ErrorActiveState   ErrorActiveState
						-> reset the lever watchdog, provide the lamp on period, for the housekeeping 
						   phase

	 ErrorStateHousekeeping        
						ErrorStateDevelopment
						-> develop the plate and blink red (this is a highly blocking station, because the plate development
						does not allow other tasks to be performed, develop only)
						
	 ErrorStateDevelopment
						ErrorStateHousekeeping
						 -> do housekeeping and blink red (we call this wildcard error state, if the battery is low, this is this state)

	 
	 ----------- Init Plate ---------------------
	 1. Send SetState with "StartupState"
	 2. Wait for completion
	 3. Send SetState with "ActiveState"
	 
	 ----------- Display Plate ------------------
	 1. Upload Image
	 2. Send SetState with "StartActiveStateHousekeeping"
	 3. Wait for answer "Isochronous tasks have been done."
	 4. Send SetState with "ErrorStateDevelopment"
	 5. Wait for completion
	 6. Send SetState with "ActiveState"
	 7. Send SetState with "ErrorStateHousekeeping"
	 8. Upload Image

	 ----------- Acquire Plate -----------------
	 1. Send SetState with "StartActiveStateHousekeeping"
	 2. Wait for answer "Isochronous tasks have been done."
	 2. Acquire Plate (send GetState until answer == Finished = 0xB500 (1011010100000000b))
	 3. When state is "error", send SetState with "ErrorActiveState" and restart at "1."
	 4. Delete Erase Data


	 Screen Resolutions
	 ==================

	 13842.1 provides screens with different size (pixel resolution) and other material properties (color balance and gamma curve). 

	 This information may be important for the user in case he prepares images for a 13842.1 display 
	 which are DSC compressed. This is because the DSC format is able to store image dimensions only 
	 up to a limited size. Storing the seems of the large images is very expensive in terms of compression 
	 rate and decompression performance .
	 Seam support costs memory on the microcontroller to run the DSC algorithm in real-time for the image at hand.


	 Raw 16 Bit Image Data:

	 Color = Value * 256
	 							 
	 Format                 Richtigkeit des Formats ist noch nicht 100%ig gesichert!                                  Size       Usage
	 ---------------------------------
	 Gesamtformat                                                                        52950 Bytes(51.71435546875 KB)   [SMARTMELDUNG-TELEGRAMM: INFO !]
	 ---
	 HEADER                          
	   Imagegroesse                      0x4000 (16384)  Bytes
	   Pagecount der Images              0x02                         
	
	  ----------------

	  IMAGE1

	    WIDTH                            0x80 (128 Bytes)       
		HEIGHT                           0x80 (128)                     [Imagegroesse / 2 (Width * Height * 2) ]
		Image-ID                         Hash ?                       (1-255), Return parameter of 'UploadImage'

	  Imagedata                              16384 Byte                 (128 * 128 * 2)
	
	  IMAGE 2

	    WIDTH                            0x80 
		HEIGHT                           0x80                         [Imagegroesse / 2 (Width * Height * 2) ]
		Image-ID                         (1-255)                      Return parameter of 'UploadImage'
							
	  Imagedata                          32768 Byte

*/
	using System;
	using System.Collections.Generic;



	using Obroria.Api.DentalScanner741.Communication.Telegrams;

	/// <summary>
	/// Asks the device to move to the given internal state. Which transitions are allowed depends
	/// on the device's current state.
	/// </summary>
	internal class SetStateTelegram : CommandTelegram<CommandAnswerTelegram>
	{
		internal SetStateTelegram(ScannerInternalState scannerState)
			: base(DentalScannerCommand.SetState)
		{
			ScannerState = scannerState;
		}
		/// <summary>
		/// Undefined is the placeholder state for a telegram created with no state.
		/// </summary>
		public SetStateTelegram() : this(ScannerInternalState.Undefined)
		{
		}

		internal ScannerInternalState ScannerState { get; private set; }

		protected override void SerializeCore(Queue<byte> data)
		{
			base.SerializeCore(data);
			// The state enum is sent as a single 16-bit word.
			Enqueue(data, (ushort)ScannerState); // USHORT ScannerState
		}

		protected override void DeserializeCore(Queue<byte> data)
		{
			base.DeserializeCore(data);
			ScannerState = (ScannerInternalState)DequeueUInt16(data);
		}
	}
}
