/*
 * Drives the managed open, save and folder dialogs through Ui.Modal. Each test instance gets its
 * own new temporary directory, which Dispose deletes with all its contents. The tests type a path
 * into the file name box and press the accept button, then check the dialog result, the chosen
 * name and how often FileOk was raised.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Obroria.Windows.Forms;
using Xunit;

namespace Forms.Tests
{
	public class FileDialogTests : IDisposable
	{
		readonly string _dir = Path.Combine(Path.GetTempPath(), "forms-tests-" + Guid.NewGuid().ToString("N"));

		public FileDialogTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// An option panel whose layout step does nothing; it only shows that a dialog extension
		/// can be attached.
		/// </summary>
		class Options : FileDialogOptionPanel
		{
			public Options(FileDialogX dialog) : base(dialog) { }
			protected override void UpdateItemsLayout() { }
		}

		/// <summary>Types a file name into the managed file dialog and presses its accept button.</summary>
		static void Choose(Form f, string path, string button)
		{
			// The file name box has no name, so it is found as the combo box on the same row as
			// the "File name:" label.
			Label label = Ui.Find<Label>(f, l => l.Text == "File name:");
			Ui.Find<ComboBox>(f, c => c.Top == label.Top).Text = path;
			Ui.Click(f, button);
		}

		[Fact]
		public void OpenFileDialogAcceptsAFileOnceFileOkLetsIt()
		{
			string path = Path.Combine(_dir, "scan.tif");
			File.WriteAllText(path, "");
			using (var d = new OpenFileDialogX { InitialDirectory = _dir, Filter = "TIFF|*.tif", Title = "Open scan" }) {
				d.DialogExtension = new Options(d);
				int fileOks = 0;
				// Cancels only the first FileOk, so the dialog must stay open for a second
				// attempt; from the second call on, Cancel is false.
				d.FileOk += (s, e) => e.Cancel = ++fileOks == 1;
				bool openAfterCancel = false;

				DialogResult result = Ui.Modal(() => d.ShowDialog(),
					f => Choose(f, path, "Open"),
					f => {
						// The dialog's title shows that the dialog itself, and not a message box,
						// is on top after the cancel.
						openAfterCancel = f.Text == "Open scan";
						Choose(f, path, "Open");
					});

				Assert.True(openAfterCancel);
				Assert.Equal(DialogResult.OK, result);
				Assert.Equal(2, fileOks);
				Assert.Equal(path, d.FileName);
			}
		}

		[Fact]
		public void SaveFileDialogAsksBeforeOverwriting()
		{
			string path = Path.Combine(_dir, "scan.tif");
			File.WriteAllText(path, "");
			using (var d = new SaveFileDialogX { InitialDirectory = _dir, Title = "Save scan" }) {
				string prompt = null;
				int fileOks = 0;
				d.FileOk += (s, e) => fileOks++;

				DialogResult result = Ui.Modal(() => d.ShowDialog(),
					f => Choose(f, path, "Save"),
					box => {
						prompt = box.Text;
						Ui.Click(box, "Yes");
					});

				Assert.Equal("Save scan", prompt);
				Assert.Equal(DialogResult.OK, result);
				Assert.Equal(1, fileOks);
				Assert.Equal(path, d.FileName);
			}
		}

		[Fact]
		public void FolderBrowserReturnsTheSelectedFolder()
		{
			using (var d = new FolderBrowserDialogX { Description = "Scan folder", SelectedPath = _dir }) {
				// The folder browser starts at the given folder, and OK returns it unchanged.
				DialogResult result = Ui.Modal(() => d.ShowDialog(), f => Ui.Click(f, "OK"));
				Assert.Equal(DialogResult.OK, result);
				Assert.Equal(_dir, d.SelectedPath);
			}
		}
	}
}
