/*
 * Opens a window with the library's controls and one button per dialog. Each button calls Show,
 * which opens its dialog modally, prints the dialog result with a text picked by a selector, and
 * disposes the dialog. A 100 ms timer advances two progress providers that the status bar follows.
 * With --auto, OnShown clicks every button in turn, and each Show arms a 500 ms timer that closes
 * the newest open form, so the run ends without input.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Obroria;
using Obroria.DotNetBar;
using Obroria.DotNetBar.Dialogs;
using Obroria.Drawing;
using Obroria.Windows.Forms;

namespace FormsExample
{
	/// <summary>
	/// A window with the library's controls (tab strip with tooltips, status bar following two
	/// progress providers, control list box, zooming picture box) and a button per dialog.
	/// With --auto each dialog is opened in turn, closed after a moment and its result printed.
	/// </summary>
	static class Program
	{
		/// <summary>
		/// Set in Main before the form is built; Show and OnShown read it.
		/// </summary>
		static bool _auto;

		[STAThread]
		static void Main(string[] args)
		{
			_auto = args.Contains("--auto");
			Application.Run(new MainForm());
		}

		class ScannerPage : PropertyPage
		{
			public ScannerPage()
			{
				var box = new TextBoxX { Text = "127.0.0.1", Dock = DockStyle.Top };
				// Any edit marks the page as changed; AcceptCore then only prints and reports
				// success.
				box.TextChanged += (s, e) => Changed = true;
				Controls.Add(box);
			}

			protected override bool AcceptCore()
			{
				Console.WriteLine("Scanner page saved");
				return true;
			}
		}

		class MainForm : Office2007Form
		{
			readonly string _presets = Path.Combine(Path.GetTempPath(), "FormsExample");
			readonly ProgressProvider _global = new ProgressProvider("Scanning");
			readonly ProgressProvider _step = new ProgressProvider();

			public MainForm()
			{
				Text = "Obroria forms example";
				ClientSize = new Size(720, 480);
				// Creates the temp folder and one empty .preset file there, so the file and preset
				// dialogs opened at it have a folder and a file to show.
				Directory.CreateDirectory(_presets);
				File.WriteAllText(Path.Combine(_presets, "Default.preset"), "");

				var tabs = new SuperTabStrip2 { Dock = DockStyle.Top };
				tabs.Tabs.Add(new SuperTabItem2 { Text = "Scan", TooltipInfo = new SuperTooltipInfo("Scan", "Starts a scan of the model.") });
				tabs.Tabs.Add(new SuperTabItem2 { Text = "View", TooltipInfo = new SuperTooltipInfo("View", "Shows the last scan.") });
				tabs.ShowTooltip += (s, e) => Console.WriteLine("Tooltip of " + ((BaseItem)s).Text);

				var status = new GlobalProgressStatusBar { Dock = DockStyle.Bottom, GlobalProgressProvider = _global, SingleStepProgressProvider = _step };
				var progress = new Timer { Interval = 100, Enabled = true };
				progress.Tick += (s, e) => {
					// A finished provider is reset before the increments, so the bars start over.
					// Global grows 2 per tick and step 20, so the tooth number (global / 10 + 1)
					// rises every five ticks: 0 to 8 gives Tooth 1, 10 gives Tooth 2.
					if (_global.IsFinished)
						_global.Reset();
					if (_step.IsFinished)
						_step.Reset();
					_step.StatusText = "Tooth " + ((int)_global.Progress / 10 + 1);
					_step.Progress += 20;
					_global.Progress += 2;
				};

				var rows = new ControlListBox<TextBoxX> { Dock = DockStyle.Left, Width = 180 };
				var buttons = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 130 };
				var picture = new PictureBoxX { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, Image = Gradient() };
				// WinForms docks in reverse order of adding, so status, tabs, buttons and rows
				// take their edges first and the Fill picture, added first, gets the rest.
				Controls.Add(picture);
				Controls.Add(rows);
				Controls.Add(buttons);
				Controls.Add(tabs);
				Controls.Add(status);
				rows.Rows.Count = 3;

				Add(buttons, "Login", Login);
				Add(buttons, "About", () => Show(new AboutBox(), d => d.ProductName + ", " + d.ProductVersion + ", " + d.Copyright));
				Add(buttons, "Properties", () => Show(Properties(new PropertyDialog()), d => "closed"));
				Add(buttons, "Tools", () => Show(Properties(new ToolsDialog()), d => "closed"));
				Add(buttons, "Open file", () => Show(new OpenFileDialogX { InitialDirectory = _presets, Title = "Open" }, d => d.FileName));
				Add(buttons, "Save file", () => Show(new SaveFileDialogX { InitialDirectory = _presets, Title = "Save" }, d => d.FileName));
				Add(buttons, "Folder", () => Show(new FolderBrowserDialogX { SelectedPath = _presets }, d => d.SelectedPath));
				Add(buttons, "Save preset", () => Show(new SavePresetDialog { PresetsDirectory = _presets, PresetExtension = "preset", DefaultName = "New" }, d => d.Path));
				Add(buttons, "Presets", () => Show(new OrganizePresetsDialog { PresetDirectory = _presets, PresetExtension = "preset" }, d => "closed"));
			}

			static DibSection Gradient()
			{
				var dib = new DibSection(64, 64);
				// Each pixel packs red x*4, green y*4 and blue 128 as 0xRRGGBB; x = 10, y = 5
				// gives 0x281480, and 63*4 = 252 still fits a byte.
				for (int y = 0; y < 64; y++)
					dib.SetLine(0, y, Enumerable.Range(0, 64).Select(x => (x * 4 << 16) | (y * 4 << 8) | 128).ToArray());
				return dib;
			}

			static PropertyDialog Properties(PropertyDialog dialog)
			{
				// Each call builds a Device node with a Scanner child, each with its own
				// ScannerPage.
				dialog.Nodes.Add(new PropertyPageNode("Device", new ScannerPage()) { Nodes = { new PropertyPageNode("Scanner", new ScannerPage()) } });
				return dialog;
			}

			void Add(FlowLayoutPanel panel, string text, Action action)
			{
				var button = new ButtonX { Text = text, Width = 120 };
				button.Click += (s, e) => action();
				panel.Controls.Add(button);
			}

			void Login()
			{
				var login = new LoginDialog { MaxTrials = 3 };
				// The list holds hash codes of the passwords, not the strings themselves.
				login.PasswordList.Add("user".GetHashCode());
				login.PasswordList.Add("service".GetHashCode());
				Show(login, d => "denied=" + d.AccessDenied + " index=" + d.AccessIndex);
			}

			/// <summary>Shows a dialog; in auto mode it is cancelled after half a second.</summary>
			void Show<T>(T dialog, Func<T, string> result) where T : IDisposable
			{
				// The timer is made before ShowDialog because that call blocks until the dialog
				// closes; its ticks still run inside the modal loop.
				Timer close = null;
				if (_auto) {
					close = new Timer { Interval = 500, Enabled = true };
					close.Tick += (s, e) => {
						close.Stop();
						Application.OpenForms.Cast<Form>().Last().Close();
					};
				}
				// T must be a Form or a CommonDialogX, or the cast throws; the detour through
				// object is needed because C# does not cast a type parameter straight to a class.
				DialogResult answer = dialog is Form ? ((Form)(object)dialog).ShowDialog(this) : ((CommonDialogX)(object)dialog).ShowDialog(this);
				Console.WriteLine(dialog.GetType().Name + ": " + answer + " " + result(dialog));
				if (close != null)
					close.Dispose();
				dialog.Dispose();
			}

			protected override void OnShown(EventArgs e)
			{
				base.OnShown(e);
				if (!_auto)
					return;
				// Single needs exactly one FlowLayoutPanel among the direct controls, and it holds
				// only buttons made by Add. Each PerformClick returns only after its dialog
				// closes, so the dialogs run one after another before Close ends the application.
				foreach (ButtonX button in Controls.OfType<FlowLayoutPanel>().Single().Controls)
					button.PerformClick();
				Close();
			}
		}
	}
}
