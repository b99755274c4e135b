/*
 * Tests run the splash form twice on in-memory settings to check that one launch stores its pace
 * and the next one shows a remaining time, and test two WinForms extension helpers. ShowSplash
 * hosts the form on an STA thread while the test thread sets three statuses 250 ms apart. It then
 * fades the form out and waits up to 5 s for the thread to end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Obroria.ApplicationServices;
using Obroria.Windows.Forms;
using Xunit;

namespace Obroria.Tests
{
	public class MemorySettings : ApplicationSettings
	{
		public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
		/// <summary>
		/// A missing key yields null.
		/// </summary>
		protected override string GetValueCore(string key) { string v; return Values.TryGetValue(key, out v) ? v : null; }
		protected override void SetValueCore(string key, string value) { Values[key] = value; }
	}

	public class FormsTests
	{
		static string ShowSplash(MemorySettings settings)
		{
			var splash = new SplashForm
			{
				BackgroundImage = new Bitmap(200, 100),
				ApplicationSettings = settings,
				ProgressBarBounds = new Rectangle(10, 80, 180, 10),
				StatusLabelBounds = new Rectangle(10, 10, 180, 20),
				RemainingTimeLabelBounds = new Rectangle(10, 40, 180, 20),
				MinimumTime = TimeSpan.FromMilliseconds(600),
				FadeInTime = TimeSpan.FromMilliseconds(100),
				FadeOutTime = TimeSpan.FromMilliseconds(100),
			};
			// FadeIn runs before Application.Run on the same thread, which then pumps messages
			// until FadeOut closes and disposes the form.
			var thread = new Thread(() => { splash.FadeIn(); Application.Run(splash); });
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			string remaining = null;
			foreach (var step in new[] { "Loading", "Plug-ins", "Ready" })
			{
				splash.SetStatus(step);
				splash.SetReference();
				Thread.Sleep(250);
				// Keeps the first label text ending in "remaining", or null if no step showed such
				// a label.
				remaining = remaining ?? splash.Controls.OfType<Label>().Select(l => l.Text).FirstOrDefault(t => t.EndsWith("remaining"));
			}
			splash.FadeOut();
			Assert.True(thread.Join(5000));
			Assert.True(splash.IsDisposed);
			return remaining;
		}

		[Fact]
		public void SplashScreenLearnsItsPaceFromThePreviousLaunch()
		{
			var settings = new MemorySettings();
			// The first launch has no stored pace, so it shows no remaining time. It stores three
			// increasing fractions below 1 and a positive increment, which are parsed here with
			// the invariant culture.
			Assert.Null(ShowSplash(settings));
			var fractions = settings.Values["Percents"].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(t => double.Parse(t, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
			Assert.Equal(3, fractions.Length);
			Assert.True(fractions[0] < fractions[1] && fractions[2] < 1);
			Assert.True(double.Parse(settings.Values["Increment"], System.Globalization.CultureInfo.InvariantCulture) > 0);
			Assert.Matches(@"^\d+ seconds? remaining$", ShowSplash(settings));
		}

		[Fact]
		public void CheckedListBoxAndDataGridViewExtenders()
		{
			using (var list = new CheckedListBox())
			{
				list.Items.AddRange(new object[] { "a", "b" }, true);
				list.Items.AddRange(new object[] { "c" }, CheckState.Indeterminate);
				// CheckedItems counts indeterminate items too, so all three appear.
				Assert.Equal(3, list.CheckedItems.Count);
				Assert.Equal(CheckState.Indeterminate, list.GetItemCheckState(2));
				list.SetItemsChecked(false);
				Assert.Empty(list.CheckedItems);
				list.SetItemsCheckState(CheckState.Checked);
				Assert.Equal(3, list.CheckedItems.Count);
			}
			using (var grid = new DataGridView())
			{
				grid.DoubleBuffered(true);
				// DoubleBuffered is protected on Control, so reflection reads what the extension
				// set.
				Assert.True((bool)typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid));
			}
		}
	}
}
