/*
 * Tests for PropertyDialog and ToolsDialog, using a page that marks itself changed on demand and
 * can be told to fail saving. Apply and Ok must save only the changed pages, and a failing page
 * must keep the dialog open on it. Access rights hide pages, and expert mode needs the overridable
 * login and is passed on to the pages. The tools dialog puts top-level nodes on a navigation pane
 * and their children in a tree.
 */
using System.Linq;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using Obroria.Windows.Forms;
using Xunit;

namespace Forms.Tests
{
	public class PropertyDialogTests
	{
		/// <summary>
		/// Edit marks the page changed; AcceptCore counts successful saves and fails when Fail is
		/// set.
		/// </summary>
		class Page : PropertyPage
		{
			public bool Fail;
			public int Saved;

			public void Edit()
			{
				Changed = true;
			}

			protected override bool AcceptCore()
			{
				if (Fail)
					return false;
				Saved++;
				return true;
			}

			public override bool HandleErrors()
			{
				return false;
			}
		}

		/// <summary>
		/// Counts calls to ExpertLogin and returns AllowExpert, so a test can refuse or grant
		/// expert mode.
		/// </summary>
		class Dialog : PropertyDialog
		{
			public bool AllowExpert;
			public int Logins;

			protected override bool ExpertLogin()
			{
				Logins++;
				return AllowExpert;
			}
		}

		[Fact]
		public void ShowsPagesAllowedByRightsAndApplyAndOkSaveChangedPages()
		{
			var general = new Page();
			var advanced = new Page();
			var service = new Page();
			using (var d = new Dialog { AccessRights = AccessRights.User }) {
				d.Nodes.Add(new PropertyPageNode("General", general) { Nodes = { new PropertyPageNode("Advanced", advanced) } });
				// The Service node needs Service rights, so a User dialog hides it; the tree's top
				// level then shows only "General", with "Advanced" below it.
				d.Nodes.Add(new PropertyPageNode("Service", service) { AccessRights = AccessRights.Service });
				string[] shown = null;
				bool applyAfterEdit = false, applyAfterApply = true;
				int savedByApply = 0;

				DialogResult result = Ui.Modal(() => d.ShowDialog(),
					f => {
						shown = Ui.Find<TreeView>(f, t => true).Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
						// Editing enables Apply. Apply saves the changed page once, clears its
						// changed state and disables Apply again, all without closing the dialog.
						general.Edit();
						applyAfterEdit = Ui.Find<Button>(f, b => b.Text == "Apply").Enabled;
						Ui.Click(f, "Apply");
						savedByApply = general.Saved;
						applyAfterApply = Ui.Find<Button>(f, b => b.Text == "Apply").Enabled;
					},
					f => {
						// Ok saves only the page that has changed since Apply, so "General" is not
						// saved a second time.
						advanced.Edit();
						Ui.Click(f, "Ok");
					});

				Assert.Equal(new[] { "General" }, shown);
				Assert.Same(general, d.Nodes[0].PropertyPage);
				Assert.True(applyAfterEdit);
				Assert.Equal(1, savedByApply);
				Assert.False(applyAfterApply);
				Assert.Equal(DialogResult.OK, result);
				Assert.Equal(1, general.Saved);
				Assert.Equal(1, advanced.Saved);
				Assert.Equal(0, service.Saved);
			}
		}

		[Fact]
		public void ExpertModeNeedsTheExpertLogin()
		{
			var page = new Page();
			using (var d = new Dialog()) {
				d.Nodes.Add(new PropertyPageNode("General", page));
				int changes = 0;
				d.ExpertModeChanged += (s, e) => changes++;
				bool refused = true;

				Ui.Modal(() => d.ShowDialog(),
					f => {
						var box = Ui.Find<CheckBoxX>(f, c => true);
						// The first check calls the login, which refuses, so the box unchecks
						// itself and expert mode stays off. The second login succeeds: two logins,
						// one mode change, and the page receives the mode. Cancel does not undo
						// it.
						box.Checked = true;
						refused = !box.Checked && !d.ExpertMode;
						d.AllowExpert = true;
						box.Checked = true;
					},
					f => Ui.Click(f, "Cancel"));

				Assert.True(refused);
				Assert.Equal(2, d.Logins);
				Assert.True(d.ExpertMode);
				Assert.True(page.ExpertMode);
				Assert.Equal(1, changes);
			}
		}

		[Fact]
		public void OkStaysOnAPageThatFailsToSave()
		{
			var good = new Page();
			var bad = new Page { Fail = true };
			using (var d = new Dialog()) {
				d.Nodes.Add(new PropertyPageNode("Good", good));
				d.Nodes.Add(new PropertyPageNode("Bad", bad));
				bool stayedOnBad = false;

				DialogResult result = Ui.Modal(() => d.ShowDialog(),
					f => {
						good.Edit();
						bad.Edit();
						// Ok saves "Good", but "Bad" fails, so the dialog stays open with the
						// failing page selected. Cancel then closes it with Cancel, and "Bad"
						// still counts as changed.
						Ui.Click(f, "Ok");
					},
					f => {
						stayedOnBad = f == d && d.SelectedPage == bad;
						Ui.Click(f, "Cancel");
					});

				Assert.True(stayedOnBad);
				Assert.Equal(DialogResult.Cancel, result);
				Assert.Equal(1, good.Saved);
				Assert.True(bad.Changed);
			}
		}

		[Fact]
		public void ToolsDialogShowsTopNodesAsButtonsAndTheirChildrenInTheTree()
		{
			var calibration = new Page();
			var colours = new Page();
			using (var d = new ToolsDialog()) {
				// Top-level nodes have no page and become navigation pane buttons; their children
				// fill a tree inside the pane's panel.
				d.Nodes.Add(new PropertyPageNode("Scanner", null) { Nodes = { new PropertyPageNode("Calibration", calibration), new PropertyPageNode("Network", new Page()) } });
				d.Nodes.Add(new PropertyPageNode("Viewer", null) { Nodes = { new PropertyPageNode("Colours", colours) } });
				d.Show();
				// Lets the shown dialog finish creating and laying out its controls before the
				// test looks for them.
				Application.DoEvents();

				var pane = Ui.Find<NavigationPane>(d, p => true);
				var tree = Ui.Find<TreeView>(d, t => true);
				Assert.Equal(new[] { "Scanner", "Viewer" }, pane.Items.Cast<BaseItem>().Select(i => i.Text));
				Assert.IsType<NavigationPanePanel>(tree.Parent);
				Assert.True(tree.Visible);
				// At first the tree lists the children of both top nodes; clicking the "Viewer"
				// button narrows it to "Colours".
				Assert.Equal(new[] { "Calibration", "Network", "Colours" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));

				pane.Items[1].RaiseClick();
				Assert.Equal(new[] { "Colours" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
				tree.SelectedNode = tree.Nodes[0];
				Assert.Same(colours, d.SelectedPage);
				d.Close();
			}
		}

		[Fact]
		public void TheTreeKeepsShowingTheSelectedPageAfterExpertModeChanges()
		{
			var general = new Page();
			var network = new Page();
			using (var d = new Dialog { AllowExpert = true }) {
				d.Nodes.Add(new PropertyPageNode("General", general));
				d.Nodes.Add(new PropertyPageNode("Network", network));
				d.Show();
				Application.DoEvents();
				var tree = Ui.Find<TreeView>(d, t => true);
				tree.SelectedNode = tree.Nodes[1];
				Assert.Same(network, d.SelectedPage);

				// Turning on expert mode must keep "Network" as the selected page and leave its
				// node selected in the tree.
				Ui.Find<CheckBoxX>(d, c => true).Checked = true;
				Assert.True(d.ExpertMode);
				Assert.Same(network, d.SelectedPage);
				Assert.NotNull(tree.SelectedNode);
				Assert.Equal("Network", tree.SelectedNode.Text);
				d.Close();
			}
		}
	}
}
