/*
 * Tests for the preset dialogs, run against a fresh temporary directory for each test instance.
 * SavePresetDialog must refuse invalid names, ask before overwriting, and build its path from the
 * directory, the name and the extension. OrganizePresetsDialog must list and delete only files
 * with the preset extension.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Obroria.DotNetBar.Dialogs;
using Obroria.Windows.Forms;
using Xunit;

namespace Forms.Tests
{
	public class PresetDialogTests : IDisposable
	{
		readonly string _dir = Path.Combine(Path.GetTempPath(), "forms-tests-" + Guid.NewGuid().ToString("N"));

		public PresetDialogTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		static void Name(Form f, string name)
		{
			// The dialog's first text box found is taken as the name box.
			Ui.Find<TextBox>(f, t => true).Text = name;
			Ui.Click(f, "Save");
		}

		[Fact]
		public void SavePresetRefusesInvalidNamesAndAsksBeforeOverwriting()
		{
			File.WriteAllText(Path.Combine(_dir, "Existing.preset"), "");
			using (var d = new SavePresetDialog { PresetsDirectory = _dir, PresetExtension = "preset", DefaultName = "New" }) {
				string shownName = null, refusal = null;
				bool openAfterRefusal = false, openAfterNo = false;

				// The steps alternate between the dialog and the message boxes it shows. A name
				// with a slash is refused with a "Save Preset" box, and the dialog stays open. An
				// existing name brings up the overwrite question; No leaves the dialog open, and
				// Yes after a second Save accepts the name.
				DialogResult result = Ui.Modal(() => d.ShowDialog(),
					f => {
						shownName = Ui.Find<TextBox>(f, t => true).Text;
						Name(f, "a/b");
					},
					box => {
						refusal = box.Text;
						Ui.Click(box, "OK");
					},
					f => {
						openAfterRefusal = f == d;
						Name(f, "Existing");
					},
					box => Ui.Click(box, "No"),
					f => {
						openAfterNo = f == d;
						Ui.Click(f, "Save");
					},
					box => Ui.Click(box, "Yes"));

				Assert.Equal("New", shownName);
				Assert.Equal("Save Preset", refusal);
				Assert.True(openAfterRefusal);
				Assert.True(openAfterNo);
				Assert.Equal(DialogResult.OK, result);
				Assert.Equal(Path.Combine(_dir, "Existing.preset"), d.Path);
			}
		}

		[Fact]
		public void OrganizePresetsListsAndDeletesPresetFiles()
		{
			foreach (string name in new[] { "a.preset", "b.preset", "c.txt" })
				File.WriteAllText(Path.Combine(_dir, name), "");
			using (var d = new OrganizePresetsDialog { PresetDirectory = _dir, PresetExtension = "preset" }) {
				string[] before = null, after = null;

				Ui.Modal(() => d.ShowDialog(),
					f => {
						// Only .preset files are listed, by name without the extension, so "c.txt"
						// is missing.
						var list = Ui.Find<ListViewEx>(f, l => true);
						before = list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t).ToArray();
						list.Items.Cast<ListViewItem>().First(i => i.Text == "a").Selected = true;
						// The delete button is found as the button that has an image; the next
						// step confirms the deletion.
						Ui.Find<Button>(f, b => b.Image != null).PerformClick();
					},
					box => Ui.Click(box, "Yes"),
					f => {
						after = Ui.Find<ListViewEx>(f, l => true).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
						Ui.Click(f, "Ok");
					});

				Assert.Equal(new[] { "a", "b" }, before);
				Assert.Equal(new[] { "b" }, after);
				// Confirming deletes the file from disk and leaves the other files alone.
				Assert.Equal(new[] { "b.preset", "c.txt" }, Directory.GetFiles(_dir).Select(Path.GetFileName).OrderBy(n => n));
			}
		}

		[Fact]
		public void SavePresetKeepsADottedNameWhole()
		{
			using (var d = new SavePresetDialog { PresetsDirectory = _dir, PresetExtension = "preset", DefaultName = "New" }) {
				// The extension is appended to "Scan v1.2" rather than replacing ".2".
				DialogResult result = Ui.Modal(() => d.ShowDialog(), f => Name(f, "Scan v1.2"));
				Assert.Equal(DialogResult.OK, result);
				Assert.Equal(Path.Combine(_dir, "Scan v1.2.preset"), d.Path);
			}
		}
	}
}
