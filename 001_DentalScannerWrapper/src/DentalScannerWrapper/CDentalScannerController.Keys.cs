/*
 * Turns one hardware key press into the next screen state for whichever menu the scanner shows,
 * then hands that state to ProcessScreenState. The whole transition runs under thisLock, and
 * nothing happens once DotNetPluginReady is true or when no device is attached. In the scan, erase
 * and ConstCheck flows, the start key writes the image plate size and queues
 * MoveToLoadingPosition, and the cancel keys queue RetractSlider. Every slider or position move in
 * this method goes through _taskQueue rather than being called inline. The property screens change
 * standby time, backlight brightness and button sensitivity in place, and the brightness and
 * sensitivity editors keep an entry value that Escape restores. Several Escape branches queue
 * DotNetPluginReady = true, after which this method ignores every further key.
 */
using Obroria.Api.DentalScanner741;
using log4net;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DentalScannerWrapper
{
	/// <summary>
	/// This code implements the basic scan process.
	/// 
	/// Step 1: X-ray image is taken in clinic.
	/// Step 2: Scanning is activated in the dialog box of the DentalScannerWrapper, the central scanner software or individual diagnosis software.
	///         --> CDentalScannerController.BeginScanning(nominalsize)
	///            1.1 .NET plugin is waiting for scanner with calls of CDentalScannerController.OnScannerTimer() / CDentalScannerController.CheckScannerMode().
	///                This is cyclically triggered by the timer timerReady.
	///            1.2 If scanner is not in mode Ready or Scanning, key ReadStart is disable. 
	///            1.3 If scanner is in mode Ready or Scanning and IPLM is still inserted, one line of the green ready sign is added to BL display (ReadyCountdown).
	///            1.4 If scanner is in mode Open or Ready with IPLM removed, red ERROR text is shown in BL display.
	///            
	///            If timerErrorTimeout expires in state 1.1, flag DotNetPluginReady is set to true.
	/// Step 3: Operator inserts foil
	///         --> CDentalScannerController.OnEvent(LoadingStart)
	///         If foil is already present (scanning setup twice), CDentalScannerController.OnEvent(PhotoContactPaperEx) is also proccessed.
	/// Step 4: Start
	/// Step 5: RetractSlider
	/// Step 6: Scanning starts
	///         --> CDentalScannerController.OnEvent(ScanningStart) 
	///         If LED response time expired with LEDManager.EvStatus = LEDStatusError: MarshalledStatus = SensorOverlight
	///         If foil is present and key < A4 without pressing ESC before: MarshalledStatus = ReadErrorSize
	///         else: 	indicateSuccess = -1
	///           		ScanDialog.UpdateStatus = MarshalledStatus
	///           		DotNetPluginReady = true
	///           		return (not continue with steps 7-9)
	/// Step 7: Scanning ends successfully
	///         --> CDentalScannerController.OnEvent(ScanningEnd)
	///         If scanning was successfull: indicateSuccess = 1, else: MarshalledStatus = ReadError
	/// 		ScanDialog.UpdateStatus = MarshalledStatus
	/// 		DotNetPluginReady = true
	/// Step 8: MoveToScanningPosition.  The calling software then waits with Key BTN_START until scanner is in mode Ready or IPLM is removed.
	/// Step 9: Operator removes foil
	/// 
	/// Step 1-100: 	If error occurs DotNetPluginReady is set to true. 
	///             	The calling software then presses key BTN_START and calls BeginScanning() again.
	/// </summary>
	public partial class CDentalScannerController : IDentalScannerWrapper
	{
	    /// <summary>
	    /// Takes one key code from the device. It holds thisLock for the whole read-decide-write
	    /// cycle, so two key events cannot interleave their reads and writes of _ScreenState and
	    /// the edit fields. The chosen state is passed to ProcessScreenState at the end, not
	    /// assigned here.
	    /// </summary>
	    private void ProcessKey(Obroria.Api.DentalScanner741.Key key)
		{
			lock (thisLock)
			{
				_log.Debug("ProcessKey( " + key + " ) - ScreenState is " + _ScreenState);

				// Once DotNetPluginReady is true, every key is ignored. Several Escape branches
				// below queue exactly this assignment, so after that task has run, further presses
				// change nothing until the flag is false again.
				if (DotNetPluginReady == true)
				{
					_log.Info("Method ProcessScreenState: DotNetPluginReady == true, exiting");
					return;
				}

				// With no device attached, the key is dropped after the debug log, and
				// ProcessScreenState is not called.
				if (_Device != null)
				{
					try
					{
						// Starts as Invalid. Branches whose default case only logs leave it that
						// way, and that value is then passed on to ProcessScreenState.
						ScreenState nextScreenState = ScreenState.Invalid;

						_log.Info("In ScreenState " + _ScreenState + " key received: " + key);

						// The outer switch picks the current screen and the inner switch picks the
						// key. Each screen lists the same six keys: btnStart, btnCancel, btnAck,
						// btnClean, btnSettings and btnInfo. Any other key value is logged as
						// invalid.
						switch (_ScreenState)
						{
							// State Open (ScreenState = 0 / DPM Main Menu)
							case ScreenState.Open:	// 0
								// In Open every listed key is accepted but has no effect, and the
								// state stays Open whatever the key.
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:		// DownArrow=1
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2
									case Obroria.Api.DentalScanner741.Key.btnAck:		// Enter=4
									case Obroria.Api.DentalScanner741.Key.btnClean:		// Escape=8
									case Obroria.Api.DentalScanner741.Key.btnSettings:	// F1
									case Obroria.Api.DentalScanner741.Key.btnInfo:		// F4
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								nextScreenState = ScreenState.Open;
								break;

							// State StartErase (ScreenState = 5000 / DPM Menu Erase)
							case ScreenState.StartErase:	
								switch (key)
								{
									// The size is written synchronously before the move is queued,
									// so the device already holds _FoilSize by the time the queued
									// MoveToLoadingPosition runs.
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										
										_log.Debug("_Device.ImagePlateSize = _FoilSize");
										_Device.ImagePlateSize = _FoilSize;
										_taskQueue.AddTask(() => { _Device.MoveToLoadingPosition(); });
										_log.Debug("Add Task _Device.MoveToLoadingPosition()");

										_log.Debug("nextScreenState = ScreenState.InsertErase");
										nextScreenState = ScreenState.InsertErase;
										break;
									case Obroria.Api.DentalScanner741.Key.btnCancel:
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnAck:
										nextScreenState = _ScreenState;
										break;
									// Escape keeps StartErase but queues DotNetPluginReady = true.
									// Once that task has run, the check at the top makes
									// ProcessKey ignore all later keys.
									case Obroria.Api.DentalScanner741.Key.btnClean:
										nextScreenState = _ScreenState;
										_taskQueue.AddTask(() => { DotNetPluginReady = true; }); 
										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								break;

							// State InsertErase (ScreenState = 5001 / DPM Menu Erase, with foil)
							case ScreenState.InsertErase:		// 5001
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										nextScreenState = _ScreenState;
										break;
									// UpArrow and Enter both queue a slider retract and move to
									// InterruptErase. They differ only in the argument to
									// SetFoilSize: false for UpArrow, true for Enter.
									case Obroria.Api.DentalScanner741.Key.btnCancel:
										
										_taskQueue.AddTask(() => { _Device.RetractSlider(); });
										_log.Debug("Add Task _Device.RetractSlider()");
										SetFoilSize(false);
										nextScreenState = ScreenState.InterruptErase;
										break;
									case Obroria.Api.DentalScanner741.Key.btnAck:

										_taskQueue.AddTask(() => { _Device.RetractSlider(); });
										_log.Debug("Add Task _Device.RetractSlider()");
										SetFoilSize(true);
										nextScreenState = ScreenState.InterruptErase;
										break;
									// Escape queues the retract first and the ready flag second,
									// so the flag task sits behind the slider move in the queue.
									// The screen returns to Open.
									case Obroria.Api.DentalScanner741.Key.btnClean:
										
										_taskQueue.AddTask(() => { _Device.RetractSlider(); });
										_log.Debug("Add Task _Device.RetractSlider()");

										nextScreenState = ScreenState.Open;
										_taskQueue.AddTask(() => { DotNetPluginReady = true; });
										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:	// F1
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:	// F4
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								break;

							// State InterruptErase (ScreenState = 5003 / DPM Menu Erase, after interrupt)
							case ScreenState.InterruptErase:	// 5003
								switch (key)
								{
									// Retry after an interruption: writes whatever _FoilSize holds
									// now, queues the loading move again and returns to
									// InsertErase.
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										
										_log.Debug(" _Device.ImagePlateSize = " + _FoilSize);
										_Device.ImagePlateSize = _FoilSize;
										_taskQueue.AddTask(() => { _Device.MoveToLoadingPosition(); });
										_log.Debug("Add Task _Device.MoveToLoadingPosition()");

										nextScreenState = ScreenState.InsertErase;
										break;
									// In this state UpArrow and Enter only call SetFoilSize and
									// stay in InterruptErase. No slider move is queued, because
									// both transitions into InterruptErase shown above have
									// already queued a retract.
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2
										SetFoilSize(false);
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnAck:	// Enter=4
										SetFoilSize(true);
										nextScreenState = _ScreenState;
										break;
									// Escape leaves for Open and queues the ready flag without a
									// slider move.
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
										_taskQueue.AddTask(() => { DotNetPluginReady = true; });
										nextScreenState = ScreenState.Open;
										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:	// F1
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:	// F4
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								break;

							// State Erasing (ScreenState = 5002 / DPM Menu Erase, after start)
							case ScreenState.Erasing:			// 5002
								// While erasing, no key can interrupt. All six are accepted and
								// the state is held.
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2
									case Obroria.Api.DentalScanner741.Key.btnAck:	// Enter=4
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
									case Obroria.Api.DentalScanner741.Key.btnSettings:	// F1
									case Obroria.Api.DentalScanner741.Key.btnInfo:	// F4
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								nextScreenState = _ScreenState;
								break;

							// State StartClean (ScreenState = 6000 / DPM Menu Clean)
							case ScreenState.StartClean:		// 6000
								switch (key)
								{
									// Start queues the move to the cleaning position but stays in
									// StartClean. No other key here moves hardware.
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										nextScreenState = _ScreenState;
										_taskQueue.AddTask(() => { _Device.MoveToCleaningPosition(); });
										_log.Debug("Add Task _Device.MoveToCleaningPosition()");
										break;
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2
										nextScreenState = _ScreenState;
										break;    
									case Obroria.Api.DentalScanner741.Key.btnAck:	// Enter=4
										nextScreenState = _ScreenState;
										break;    
									// As in the other top menus, Escape queues the ready flag and
									// keeps the current state.
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
										nextScreenState = _ScreenState;
										_taskQueue.AddTask(() => { DotNetPluginReady = true; });
										break;    
									case Obroria.Api.DentalScanner741.Key.btnSettings:	// F1
										nextScreenState = _ScreenState;
										break;   
									case Obroria.Api.DentalScanner741.Key.btnInfo:	// F4
										nextScreenState = _ScreenState;
										break;    
									default:
										_log.Error("Invalid key: " + key);
										nextScreenState = _ScreenState;
										break;
								}
								break;

							// State CleanTray (ScreenState = ?? / DPM Menu Clean Tray)
							case ScreenState.CleanTray:
								// CleanTray does not check the key at all and always stays in
								// CleanTray, so an unknown key is not even logged here.
								nextScreenState = ScreenState.CleanTray;
								break;

							// State Properties (ScreenState = 10000 / DPM Menu Properties)
							case ScreenState.Properties:		// 10000
								switch (key)
								{
									// Start opens the standby time editor. Unlike the other two
									// editors, no entry value is saved, so leaving StandbyZeit
									// returns with whatever _StandbyTime then holds.
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										nextScreenState = ScreenState.StandbyZeit;
										_log.Debug("Current standby time: " + _StandbyTime);
										break;
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2

										nextScreenState = ScreenState.Displayhelligkeit;

										// Before editing, brightness is snapped down to a multiple
										// of 10 with a floor of 10, using integer division: 47
										// becomes 47 / 10 * 10 = 40, 5 becomes 10, and 100 stays
										// 100. The snapped value is written to the device and read
										// back.
										if (_Device.DisplayBacklightBrightness < 10)
										{
											_Device.DisplayBacklightBrightness = 10;
										}
										else
										{
											_Device.DisplayBacklightBrightness = (ushort)(_Device.DisplayBacklightBrightness / 10 * 10);
										}

										_log.Debug("_Device.DisplayBacklightBrightness: " + _oldDisplayBacklightBrightness);

										// The read-back value becomes both the entry value that
										// Escape restores and the starting point for the pending
										// value the arrow keys change.
										_oldDisplayBacklightBrightness = _Device.DisplayBacklightBrightness;
										_newDisplayBacklightBrightness = _oldDisplayBacklightBrightness;

										break;
									// Enter opens the sensitivity editor. It saves the device's
									// current ButtonSensitivity as the value Escape restores and
									// copies it into the pending value.
									case Obroria.Api.DentalScanner741.Key.btnAck: // Enter=4
										nextScreenState = ScreenState.Tastenempfindlichkeit;
										_log.Debug("_oldKeySensibility = _Device.ButtonSensitivity " + _oldKeySensibility);
										_oldKeySensibility = _Device.ButtonSensitivity;
										_newKeySensibility = _oldKeySensibility;
										break;
									// Escape in Properties queues the ready flag and stays in
									// Properties.
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
										nextScreenState = _ScreenState;
										_taskQueue.AddTask(() => { DotNetPluginReady = true; });
										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:	// F1
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("ScreenState.Properties Invalid key: " + key);
										nextScreenState = _ScreenState;
										break;
								}
								break;

							// State StandbyZeit (ScreenState = 10001 / DPM Menu Properties - standby time)
							case ScreenState.StandbyZeit:		// 10001
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										nextScreenState = ScreenState.Properties;
										break;
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2

										// UpArrow lowers the standby time in steps that shrink
										// toward the bottom: 10 while above 30, 5 while above 5,
										// and 1 while above 1. At 1 nothing changes, so for
										// example 3 goes to 2, 2 goes to 1, and 1 stays 1.
										if (_StandbyTime > 30)
										{
											_StandbyTime -= 10;
										}
										else if (_StandbyTime > 5)
										{
											_StandbyTime -= 5;
										}
										else if (_StandbyTime > 1)
										{
											_StandbyTime--;
										}
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnAck:	// Enter=4

										// Enter raises it in growing steps: 1 below 5, 5 below 30,
										// and 10 below 50. A value that passes none of these
										// bounds is set to exactly 60. For example, 1 becomes 2
										// and 4 becomes 5.
										if (_StandbyTime < 5)
										{
											_StandbyTime++;
										}
										else if (_StandbyTime < 30)
										{
											_StandbyTime += 5;
										}
										else if (_StandbyTime < 50)
										{
											_StandbyTime += 10;
										}
										else
										{
											_StandbyTime = 60;
										}
										// Only the field _StandbyTime changes in this state; none
										// of these keys writes a device property.
										nextScreenState = _ScreenState;
										break;
									// Start and Escape both return to Properties. Neither restores
									// an earlier standby time, because none was saved on entry.
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
										nextScreenState = ScreenState.Properties;
										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:	// F1
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:	// F4
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("ScreenState.StandbyZeit Invalid key: " + key);
										nextScreenState = _ScreenState;
										break;
								}
								break;

							// State Displayhelligkeit (ScreenState = 10002 / DPM Menu Properties - display brightness)
							case ScreenState.Displayhelligkeit:	// 10002
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1

										nextScreenState = ScreenState.Properties;

										break;

									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2

										// UpArrow lowers the pending brightness by 10 with a floor
										// of 10 and writes it to the device at once: 40 becomes
										// 30, 20 becomes 10, and 10 stays 10.
										if (_newDisplayBacklightBrightness > 10)
										{
											_newDisplayBacklightBrightness -= 10;
										}
										else
										{
											_newDisplayBacklightBrightness = 10;
										}

										_Device.DisplayBacklightBrightness = _newDisplayBacklightBrightness;

										nextScreenState = _ScreenState;

										break;

									case Obroria.Api.DentalScanner741.Key.btnAck:
										// Enter raises it by 10 with a ceiling of 100, also
										// writing it immediately: 90 becomes 100, and 100 stays
										// 100. Because the value was snapped on entry, it moves
										// only through multiples of 10.
										if (_newDisplayBacklightBrightness < 100)
										{
											_newDisplayBacklightBrightness += 10;
										}
										else
										{
											_newDisplayBacklightBrightness = 100;
										}
										_Device.DisplayBacklightBrightness = _newDisplayBacklightBrightness;
										nextScreenState = _ScreenState;
										break;

									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8

										// Escape discards the edit by writing the entry value back
										// to the device and resetting the pending value to it.
										// Start returns to Properties instead and keeps the last
										// written brightness.
										nextScreenState = ScreenState.Properties;
										_newDisplayBacklightBrightness = _oldDisplayBacklightBrightness;
										_log.Debug("_Device.DisplayBacklightBrightness = " + _newDisplayBacklightBrightness);
										_Device.DisplayBacklightBrightness = _oldDisplayBacklightBrightness;

										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:	// F1
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:	// F4
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("Invalid key: " + key);
										nextScreenState = _ScreenState;
										break;
								}
								break;

							// State Tastenempfindlichkeit (ScreenState = 10004 / DPM Menu Properties - key sensitivity)
							case ScreenState.Tastenempfindlichkeit:	// 10004
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										nextScreenState = ScreenState.Properties;
										break;
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2
										// The pending sensitivity is kept within 1 to 2: UpArrow
										// steps down only above 1, and Enter steps up only below
										// 2. Each change is written to ButtonSensitivity
										// immediately, and at a bound the key is accepted without
										// any write.
										if (_newKeySensibility > 1)
										{
											_newKeySensibility--;
											_log.Debug("_Device.ButtonSensitivity = " + _newKeySensibility);
											_Device.ButtonSensitivity = _newKeySensibility;
										}
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnAck:
										if (_newKeySensibility < 2)
										{
											_newKeySensibility++;
											_log.Debug("_Device.ButtonSensitivity = " + _newKeySensibility);
											_Device.ButtonSensitivity = _newKeySensibility;
										}
										nextScreenState = _ScreenState;
										break;
									// Escape writes the saved entry value back to the device and
									// resets the pending value to match. Start keeps the last
									// written sensitivity.
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
										nextScreenState = ScreenState.Properties;
										_log.Debug("_Device.ButtonSensitivity = " + _oldKeySensibility);
										_Device.ButtonSensitivity = _oldKeySensibility;
										_newKeySensibility = _oldKeySensibility;
										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:	// F1
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:	// F4
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("Invalid key: " + key);
										nextScreenState = _ScreenState;
										break;
								}
								break;

							// State Service (ScreenState = 20000 / DPM Menu Service)
							case ScreenState.Service:			// 20000
								// Service accepts all six keys without effect and always stays in
								// Service.
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2
									case Obroria.Api.DentalScanner741.Key.btnAck:	// Enter=4
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
									case Obroria.Api.DentalScanner741.Key.btnSettings:	// F1
									case Obroria.Api.DentalScanner741.Key.btnInfo:	// F4
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								nextScreenState = ScreenState.Service;
								break;

							// State Start (ScreenState = 30000 / DPM Menu Scan)
							case ScreenState.Start:				// 30000
								switch (key)
								{
									// Start begins a scan: the dialog's close action is disabled,
									// the current _FoilSize is written, and the loading move is
									// queued before the screen goes to Insert.
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										_ScanDialog.EnableClose(false);
										_Device.ImagePlateSize = _FoilSize;
										_taskQueue.AddTask(() => { _Device.MoveToLoadingPosition(); });
										_log.Debug("Add Task _Device.MoveToLoadingPosition()");
										nextScreenState = ScreenState.Insert;
										break;
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnAck:	// Enter=4
										nextScreenState = _ScreenState;
										break;
									// Escape leaves the scan flow for Open and queues the ready
									// flag, which ends key handling once it runs.
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
										nextScreenState = ScreenState.Open;
										_taskQueue.AddTask(() => { DotNetPluginReady = true; });
										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								break;

							// State Ready (ScreenState = 30003 / DPM Menu Scan - Empty with timer)
							case ScreenState.Ready:				// 30003
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										// Stops _timerReady first, so the cyclic ready check no
										// longer runs while the plate is loaded. The dialog may be
										// null here and is only touched if present. No plate size
										// is written in this branch, unlike Start.
										_timerReady.Stop();
										if (_ScanDialog != null)
										{
											_ScanDialog.EnableClose(false);
										}
										ReadyCountdown = _ReadyCountDownInit;	// 12 seconds. We change the progress bar color to green now
										_taskQueue.AddTask(() => { _Device.MoveToLoadingPosition(); });
										_log.Debug("Add Task _Device.MoveToLoadingPosition()");
										nextScreenState = ScreenState.Insert;
										break;
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnAck:	// Enter=4
										nextScreenState = _ScreenState;
										break;
									// Escape in Ready neither moves hardware nor queues the ready
									// flag, so the operator stays in the waiting screen.
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								break;

							// State Insert (ScreenState = 30001 / DPM Menu Scan - Start message)
							case ScreenState.Insert:			// 30001
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2
										// UpArrow and Enter both queue a retract and go to
										// Interrupt, passing false or true to SetFoilSize.
										_taskQueue.AddTask(() => { _Device.RetractSlider(); });
										_log.Debug("Add Task _Device.RetractSlider()");
										SetFoilSize(false);
										nextScreenState = ScreenState.Interrupt;
										break;
									case Obroria.Api.DentalScanner741.Key.btnAck:	// Enter=4
										_taskQueue.AddTask(() => { _Device.RetractSlider(); });
										_log.Debug("Add Task _Device.RetractSlider()");
										SetFoilSize(true);
										nextScreenState = ScreenState.Interrupt;
										break;
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
										// Escape retracts and returns to Ready without raising
										// DotNetPluginReady, unlike Escape in InsertErase, which
										// ends in Open with the flag queued.
										_taskQueue.AddTask(() => { _Device.RetractSlider(); });
										_log.Debug("Add Task _Device.RetractSlider()");
										nextScreenState = ScreenState.Ready;
										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								break;

							// State Interrupt (ScreenState = 30002 / DPM Menu Scan - Interrupt message)
							case ScreenState.Interrupt:			// 30002
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										// Retry from Interrupt writes the current _FoilSize,
										// queues the loading move again and returns to Insert.
										_log.Debug("_Device.ImagePlateSize = " + _FoilSize);
										_Device.ImagePlateSize = _FoilSize;
										_taskQueue.AddTask(() => { _Device.MoveToLoadingPosition(); });
										_log.Debug("Add Task _Device.MoveToLoadingPosition()");
										nextScreenState = ScreenState.Insert;
										break;
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2

										// In Interrupt, UpArrow and Enter only call SetFoilSize
										// and stay put. The slider was already retracted on the
										// way in.
										SetFoilSize(false);
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnAck:	// Enter=4

										SetFoilSize(true);
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
										// Escape goes back to Ready without queuing any move.
										nextScreenState = ScreenState.Ready;
										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								break;

							// State Scanning (ScreenState = 30004 / DPM Menu Scan - Scanning message)
							case ScreenState.Scanning:			// 30004
								// During scanning all six keys are accepted and ignored, so a
								// press cannot disturb a running scan.
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2
									case Obroria.Api.DentalScanner741.Key.btnAck:	// Enter=4
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
									case Obroria.Api.DentalScanner741.Key.btnSettings:	// F1
									case Obroria.Api.DentalScanner741.Key.btnInfo:	// F4
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								nextScreenState = _ScreenState;
								break;

							// State ConstCheckStart (ScreenState = 31000 / DPM Menu Const Check)
							case ScreenState.ConstCheckStart:	// 31000
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										// The ConstCheck flow writes a fixed plate size of 2 and
										// StandardReadMode, not _FoilSize. Both are set before the
										// loading move is queued.
										_Device.ImagePlateSize = _ConstCheckPlateSize;
										_log.Debug("_Device.ResolutionMode = Obroria.Api.DentalScanner741.ImagePlateResolutionMode.StandardReadMode");
										_Device.ResolutionMode = ImagePlateResolutionMode.StandardReadMode;
										_taskQueue.AddTask(() => { _Device.MoveToLoadingPosition(); });
										_log.Debug("Add Task _Device.MoveToLoadingPosition()");
										nextScreenState = ScreenState.ConstCheckInsert;
										break;
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnAck:	// Enter=4
										nextScreenState = _ScreenState;
										break;
									// Escape returns to Open and queues the ready flag.
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
										nextScreenState = ScreenState.Open;
										_taskQueue.AddTask(() => { DotNetPluginReady = true; });
										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								break;

							// State ConstCheckInsert (ScreenState = 31001 / DPM Menu Const Check - insert)
							case ScreenState.ConstCheckInsert:	// 31001
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnAck:	// Enter=4
										nextScreenState = _ScreenState;
										break;
									// Escape is the only key with an effect here. It queues the
									// retract, moves to ConstCheckReady and queues the ready flag
									// behind the retract task.
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8

										_taskQueue.AddTask(() => { _Device.RetractSlider(); });
										_log.Debug("Add Task _Device.RetractSlider()");

										nextScreenState = ScreenState.ConstCheckReady;

										_taskQueue.AddTask(() => { DotNetPluginReady = true; });
										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								break;

							// State ConstCheckReady (ScreenState = 31003 / DPM Menu Const Check - Empty)
							case ScreenState.ConstCheckReady:	// 31003
								// ConstCheckReady holds its state for every listed key, so only
								// the queued ready flag or a change outside this method leaves it.
								switch (key)
								{
									case Obroria.Api.DentalScanner741.Key.btnStart:	// DownArrow=1
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnCancel:	// UpArrow=2
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnAck:	// Enter=4
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnClean:	// Escape=8
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnSettings:
										nextScreenState = _ScreenState;
										break;
									case Obroria.Api.DentalScanner741.Key.btnInfo:
										nextScreenState = _ScreenState;
										break;
									default:
										_log.Error("Invalid key: " + key);
										break;
								}
								break;

							// State Test (ScreenState = 50000 /  // DPM Secret diagnostic area)
							case ScreenState.Test:				// 50000
								// In Test a key is logged, _ScreenTest is reset to 0 and the test ends.
								_log.Debug("ProcessKey: Received in ScreenState Test the key: " + key);
								nextScreenState = _ScreenState;
								_ScreenTest = 0;
								_taskQueue.AddTask(() => { DotNetPluginReady = true; });
								break;
							default:
								// An unknown current state returns before ProcessScreenState, so
								// the screen is left as it was.
								_log.Error("ProcessKey: Invalid previous ScreenState: " + _ScreenState);
								return;
						}

						// Called inside the lock and the try block, so an exception from
						// ProcessScreenState is caught and logged below just like one from a
						// device property.
						ProcessScreenState(nextScreenState);

					}
					catch (Exception ex)
					{
						// Only the exception message is logged, and the exception is swallowed, so
						// the caller never sees the failure. If it was thrown before the call
						// above, ProcessScreenState is not reached for this key.
						_log.Error("An exception occured in ProcessKey: " + ex.Message);
					}
				}
			}
		}
	}
}
