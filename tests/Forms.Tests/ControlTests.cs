/*
 * Tests for the themed controls. The label, group box and number box must take their colours from
 * the global Office renderer's colour table, both when they are created and after the table is
 * replaced. Mouse enter and leave, called directly through Input.Raise, must swap a box's dimmed
 * and normal back colours. The tests also check that the scroll bars clamp values against the
 * declared maximum, and that the picture box picks zoom factors, shows scroll bars, draws a DIB
 * and raises its resize event.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar.Rendering;
using Obroria.DotNetBar;
using Obroria.Drawing;
using Xunit;

namespace Forms.Tests
{
	public class ControlTests
	{
		/// <summary>
		/// Exposes the protected TextColor, so the test can read the colour the label paints its
		/// text with.
		/// </summary>
		class ThemedLabel : LabelX
		{
			public Color Color { get { return TextColor; } }
		}

		class ThemedGroup : Obroria.DotNetBar.GroupBoxX
		{
			public Color Color { get { return TextColor; } }
		}

		[Fact]
		public void ThemedControlsTakeTheirColoursFromTheRenderer()
		{
			// The renderer is shared by every control, so the test changes global state; the
			// finally block puts the original table back so later tests see the default colours.
			var renderer = (Office2007Renderer)GlobalManager.Renderer;
			Office2007ColorTable original = renderer.ColorTable;
			try {
				renderer.ColorTable = new Office2007ColorTable(eOffice2007ColorScheme.Black);
				var label = new ThemedLabel();
				var group = new ThemedGroup();
				var number = new NumericUpDownControl2();
				// With no ForeColor set, a themed text colour is the table's default check box
				// item text colour.
				Assert.Equal(renderer.ColorTable.CheckBoxItem.Default.Text, label.Color);
				Assert.Equal(renderer.ColorTable.CheckBoxItem.Default.Text, group.Color);
				// An explicit ForeColor overrides the themed colour.
				label.ForeColor = Color.Red;
				Assert.Equal(Color.Red, label.Color);
				// The number box's DimmedBackColor is the combo box's default background, while
				// its own BackColor property is the mouse-over background.
				Assert.Equal(renderer.ColorTable.ComboBox.Default.Background, number.DimmedBackColor);
				Assert.Equal(renderer.ColorTable.ComboBox.MouseOver.Background, number.BackColor);

				// The table is replaced after the controls exist, so the dimmed colour must follow
				// the new table.
				renderer.ColorTable = new Office2010ColorTable(eOffice2010ColorScheme.Blue);
				Assert.Equal(renderer.ColorTable.ComboBox.Default.Background, number.DimmedBackColor);
				// Casting to Control reads the base back colour actually applied; until the mouse
				// enters, that is the dimmed colour, and OnMouseEnter switches it to the declared
				// BackColor.
				Assert.Equal(number.DimmedBackColor, ((Control)number).BackColor);
				Input.Raise(number, "OnMouseEnter", EventArgs.Empty);
				Assert.Equal(number.BackColor, ((Control)number).BackColor);

				// Declared white, the text box still shows grey 232 until the mouse enters, and
				// shows it again after the mouse leaves.
				var text = new TextBoxX { BackColor = Color.White };
				Assert.Equal(Color.FromArgb(232, 232, 232), ((Control)text).BackColor);
				Input.Raise(text, "OnMouseEnter", EventArgs.Empty);
				Assert.Equal(Color.White, ((Control)text).BackColor);
				Input.Raise(text, "OnMouseLeave", EventArgs.Empty);
				Assert.Equal(Color.FromArgb(232, 232, 232), ((Control)text).BackColor);
			}
			finally {
				renderer.ColorTable = original;
			}
		}

		[Fact]
		public void ScrollBarsReachTheirMaximumAndClampSafeValues()
		{
			// A WinForms scroll bar's Value tops out at Maximum - LargeChange + 1, so the base
			// maximum is raised to 200 + 5 - 1 = 204 and the thumb can reach the declared 200.
			var h = new HScrollBarX { LargeChange = 5, Maximum = 200 };
			Assert.Equal(204, ((ScrollBar)h).Maximum);
			// SafeValue clamps into 0..Maximum: 500 becomes 200 and -5 becomes 0. The plain Value
			// setter rejects 201 against the declared maximum of 200, even though the base maximum
			// is 204.
			h.SafeValue = 500;
			Assert.Equal(200, h.Value);
			h.SafeValue = -5;
			Assert.Equal(0, h.Value);
			Assert.Throws<ArgumentOutOfRangeException>(() => h.Value = 201);

			var v = new VScrollBarX { LargeChange = 20, Maximum = 50 };
			// 50 + 20 - 1 = 69, the same rule as for the horizontal bar.
			Assert.Equal(69, ((ScrollBar)v).Maximum);
			v.SafeValue = 60;
			Assert.Equal(50, v.Value);
			// Lowering Maximum below the current value of 50 pulls the value down to 0.
			v.Maximum = 0;
			Assert.Equal(0, v.Value);
		}

		[Fact]
		public void PictureBoxZoomsFitsAndScrollsTheImage()
		{
			using (var form = new Form { ClientSize = new Size(200, 200) }) {
				var view = new PictureBoxX { Dock = DockStyle.Fill };
				form.Controls.Add(view);
				form.Show();
				// The two scroll bars are child controls of the picture box itself.
				var bars = view.Controls.Cast<Control>().ToArray();
				var h = bars.OfType<HScrollBarX>().Single();
				var v = bars.OfType<VScrollBarX>().Single();

				view.Image = new Bitmap(400, 100);
				view.SizeMode = PictureBoxSizeMode.Zoom;
				// Zoom fits the 400 x 100 image into the 200 x 200 view; the width limits it, 200
				// / 400 = 0.5, so neither bar is needed.
				Assert.Equal(0.5f, view.ZoomFactor);
				Assert.False(h.Visible || v.Visible);

				view.SizeMode = PictureBoxSizeMode.Normal;
				view.ZoomFactor = 1;
				// At factor 1, the image is 400 wide in a 200-wide view, so the horizontal bar
				// shows with a range of 400 - 200 = 200. The 100-pixel height fits, so there is no
				// vertical bar.
				Assert.True(h.Visible);
				Assert.False(v.Visible);
				Assert.Equal(200, h.Maximum);

				view.ZoomFactor = 3;
				Assert.True(h.Visible && v.Visible);
				// At factor 3 the image is 1200 x 300, so both bars show. The vertical maximum is
				// 300 less the visible height, which is the vertical bar's own height.
				Assert.Equal(300 - v.Height, v.Maximum);
			}
		}

		[Fact]
		public void PictureBoxShowsADibSectionZoomed()
		{
			using (var form = new Form { ClientSize = new Size(100, 100) })
			using (var dib = new DibSection(2, 2)) {
				// Each row is set from x = 0; factor 40 turns each source pixel into a 40 x 40
				// block.
				dib.SetLine(0, 0, new[] { 0x00FF0000, 0x0000FF00 });
				dib.SetLine(0, 1, new[] { 0x000000FF, 0x00FFFFFF });
				var view = new PictureBoxX { Dock = DockStyle.Fill, ZoomFactor = 40 };
				form.Controls.Add(view);
				form.Show();
				view.Image = dib;
				using (var shot = new Bitmap(100, 100)) {
					view.DrawToBitmap(shot, new Rectangle(0, 0, 100, 100));
					// Samples at 10 and 50 fall into the top-left, top-right and bottom-left
					// blocks. Comparing with ToArgb ignores the colour names and compares only the
					// values.
					Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), shot.GetPixel(10, 10).ToArgb());
					Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), shot.GetPixel(50, 10).ToArgb());
					Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), shot.GetPixel(10, 50).ToArgb());
				}
			}
		}

		[Fact]
		public void PictureBoxRaisesClientSizeChanged()
		{
			using (var form = new Form { ClientSize = new Size(200, 200) }) {
				var view = new PictureBoxX { Dock = DockStyle.Fill };
				form.Controls.Add(view);
				form.Show();
				int changes = 0;
				view.ClientSizeChanged += (s, e) => changes++;
				// Docked to fill, the view resizes with the form; width and height change
				// together, but the event must be raised only once.
				form.ClientSize = new Size(300, 250);
				Assert.Equal(1, changes);
			}
		}
	}
}
