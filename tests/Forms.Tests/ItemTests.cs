/*
 * Tests for the ribbon item containers. They check how the string picker builds columns or rows
 * from a two-level string tree, and how the time picker groups times by hour. They also cover how
 * the status bar follows a global and a step progress provider, how a scope ties a ribbon tab to
 * its workspace, and how the tab strip's hover tooltip behaves. Clicks and mouse moves are sent
 * directly with RaiseClick, Input.Raise or InternalMouseMove, never through the real mouse.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using Obroria;
using Obroria.DotNetBar;
using Xunit;

namespace Forms.Tests
{
	public class ItemTests
	{
		/// <summary>
		/// Builds an entry whose children are one leaf per extra string; with no extra strings the
		/// entry is itself a leaf.
		/// </summary>
		static StringsContainer Entry(string value, params string[] subs)
		{
			var entry = new StringsContainer { Value = value };
			foreach (string sub in subs)
				entry.StringList.Add(new StringsContainer { Value = sub });
			return entry;
		}

		[Fact]
		public void StringPickerSelectsSecondLevelStringsInColumnsAndAnyStringInRows()
		{
			var picker = new StringPickerContainer { ColumnsCount = 2 };
			picker.Strings.Add(Entry("Scanner", "741", "742"));
			picker.Strings.Add(Entry("Viewer", "Zoom"));
			string selected = null;
			picker.SelectionChanged += (s, e) => selected = picker.SelectedString;

			// With two columns, each top-level entry becomes a column container, and that column's
			// first item is a button holding the entry's children.
			var columns = picker.SubItems.Cast<ItemContainer>().ToArray();
			Assert.Equal(2, columns.Length);
			var scanner = (ButtonItem)columns[0].SubItems[0];
			Assert.Equal(new[] { "741", "742" }, scanner.SubItems.Cast<BaseItem>().Select(i => i.Text));
			// In column layout, clicking a top-level button selects nothing; only a second-level
			// string, here "742", is selected.
			scanner.RaiseClick();
			Assert.Null(selected);
			scanner.SubItems[1].RaiseClick();
			Assert.Equal("742", selected);

			// Switching to vertical with one column rebuilds the items as rows, where any string
			// can be selected, including the top-level "Viewer".
			picker.LayoutOrientation = eOrientation.Vertical;
			picker.ColumnsCount = 1;
			var rows = picker.SubItems.Cast<ItemContainer>().ToArray();
			Assert.Equal(2, rows.Length);
			rows[1].SubItems[0].RaiseClick();
			Assert.Equal("Viewer", selected);
		}

		[Fact]
		public void TimeSpanPickerLaysOutAnHourPerRow()
		{
			// Times are minutes after midnight: 480 to 600 in 30-minute steps gives 8:00, 8:30,
			// 9:00, 9:30 and 10:00. The end time 10:00 joins the 9 o'clock row instead of starting
			// a row of its own.
			var picker = new TimeSpanPickerContainer { BeginTime = 480, EndTime = 600, TimeStep = 30 };
			TimeSpan selected = TimeSpan.Zero;
			picker.SelectionChanged += (s, e) => selected = picker.SelectedTimeSpan;

			var rows = picker.SubItems.Cast<ItemContainer>().Select(r => r.SubItems.Cast<BaseItem>().Select(i => i.Text).ToArray()).ToArray();
			Assert.Equal(new[] { "8:00", "8:30" }, rows[0]);
			Assert.Equal(new[] { "9:00", "9:30", "10:00" }, rows[1]);
			((ItemContainer)picker.SubItems[1]).SubItems[1].RaiseClick();
			Assert.Equal(new TimeSpan(9, 30, 0), selected);
		}

		[Fact]
		public void TimeSpanPickerTakesStepsLongerThanAnHour()
		{
			// With a 90-minute step, 8:00, 9:30 and the end time 11:00 each fall in a different
			// hour, so every row holds a single item.
			var picker = new TimeSpanPickerContainer { BeginTime = 480, EndTime = 660, TimeStep = 90 };
			var rows = picker.SubItems.Cast<ItemContainer>().Select(r => r.SubItems.Cast<BaseItem>().Single().Text);
			Assert.Equal(new[] { "8:00", "9:30", "11:00" }, rows);
		}

		[Fact]
		public void StatusBarFollowsTheGlobalAndTheStepProgress()
		{
			var bar = new GlobalProgressStatusBar();
			var global = new ProgressProvider("Scanning");
			var step = new ProgressProvider();
			bar.GlobalProgressProvider = global;
			bar.SingleStepProgressProvider = step;
			// The status label is item 0, the step bar item 1 and the global bar item 3.
			var label = (LabelItem)bar.Items[0];
			var stepBar = (ProgressBarItem)bar.Items[1];
			var globalBar = (ProgressBarItem)bar.Items[3];

			// The global provider's progress sets the global bar's value and its percent text, and
			// its status text goes to the label.
			global.Progress = 40;
			global.StatusText = "Scanning tooth 3";
			Assert.Equal(40, globalBar.Value);
			Assert.Equal("40%", globalBar.Text);
			Assert.Equal("Scanning tooth 3", label.Text);

			// While a step runs, its status text takes the label's place ahead of the global one.
			step.StatusText = "Reading";
			step.Progress = 50;
			Assert.Equal(50, stepBar.Value);
			Assert.Equal("50%", stepBar.Text);
			Assert.Equal("Reading", label.Text);

			// Finishing the step resets its bar to 0 with empty text, and the label falls back to
			// the global status.
			step.Finish();
			Assert.Equal(0, stepBar.Value);
			Assert.Equal("", stepBar.Text);
			Assert.Equal("Scanning tooth 3", label.Text);
			global.Finish();
			Assert.Equal(0, globalBar.Value);
		}

		class ViewScope : Scope
		{
			/// <summary>
			/// The base constructor gets the tab text with its mnemonic, and the derived class
			/// supplies both the panel and the workspace.
			/// </summary>
			public ViewScope(Control view) : base("&View")
			{
				RibbonPanel = new RibbonPanel();
				Workspace = new Workspace(view);
			}
		}

		[Fact]
		public void ScopePairsARibbonTabWithItsWorkspace()
		{
			var view = new Panel();
			using (var scope = new ViewScope(view)) {
				// The tab's name drops the ampersand while its text keeps it; the tab's Tag points
				// back to the scope, and the scope's handle already exists after construction.
				Assert.Equal("View", scope.RibbonTab.Name);
				Assert.Equal("&View", scope.RibbonTab.Text);
				Assert.Same(scope, scope.RibbonTab.Tag);
				Assert.Same(scope.RibbonPanel, scope.RibbonTab.Panel);
				Assert.True(scope.IsHandleCreated);
				scope.Workspace.Activate();
				// Activating the workspace docks its view to fill.
				Assert.Equal(DockStyle.Fill, view.Dock);
			}
		}

		[Fact]
		public void TabStripShowsATabTooltipAfterTheHoverDelay()
		{
			using (var form = new Form()) {
				var strip = new SuperTabStrip2 { Dock = DockStyle.Top };
				var scan = new SuperTabItem2 { Text = "Scan", TooltipInfo = new SuperTooltipInfo("Scan", "Starts a scan") };
				var view = new SuperTabItem2 { Text = "View", TooltipInfo = new SuperTooltipInfo("View", "Shows the image") };
				strip.Tabs.Add(scan);
				strip.Tabs.Add(view);
				form.Controls.Add(strip);
				form.Show();
				object shown = null;
				strip.ShowTooltip += (s, e) => shown = s;
				// Simulates hovering by raising a mouse move 5 pixels inside the tab's display
				// rectangle.
				Action<BaseItem> hover = tab => Input.Raise(strip, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, tab.DisplayRectangle.X + 5, tab.DisplayRectangle.Y + 5, 0));

				hover(scan);
				Ui.Pump(50);
				// No tooltip appears within 50 ms of hovering; one for the hovered tab appears
				// within about a second more.
				Assert.Null(shown);
				Ui.Pump(1000);
				Assert.Same(scan, shown);

				shown = null;
				hover(view);
				// A mouse down on the hovered tab cancels its pending tooltip.
				Input.Raise(strip, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, view.DisplayRectangle.X + 5, view.DisplayRectangle.Y + 5, 0));
				Ui.Pump(600);
				Assert.Null(shown);

				strip.Tabs.Remove(view);
				hover(scan);
				Input.Raise(strip, "OnMouseLeave", EventArgs.Empty);
				// After the tab is removed and the mouse has left, a mouse move sent straight to
				// the removed tab must not bring back a tooltip.
				view.InternalMouseMove(new MouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
				Ui.Pump(600);
				Assert.Null(shown);
			}
		}

		[Fact]
		public void TabStripStillShowsTooltipsAfterATabCloses()
		{
			using (var form = new Form()) {
				var strip = new SuperTabStrip2 { Dock = DockStyle.Top };
				var scan = new SuperTabItem2 { Text = "Scan", TooltipInfo = new SuperTooltipInfo("Scan", "Starts a scan") };
				var view = new SuperTabItem2 { Text = "View" };
				strip.Tabs.Add(scan);
				strip.Tabs.Add(view);
				form.Controls.Add(strip);
				form.Show();

				strip.Tabs.Remove(view);
				Input.Raise(strip, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, scan.DisplayRectangle.X + 5, scan.DisplayRectangle.Y + 5, 0));
				Ui.Pump(600);
				// Any other visible open form counts as the tooltip. The result is read before the
				// mouse leaves but asserted after it, so the tooltip is dismissed even when the
				// check fails.
				bool tooltipShown = Application.OpenForms.Cast<Form>().Any(f => f != form && f.Visible);
				Input.Raise(strip, "OnMouseLeave", EventArgs.Empty);
				Assert.True(tooltipShown);
			}
		}
	}
}
