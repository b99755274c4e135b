/*
 * Shows a tree of property page nodes beside a panel holding the selected node's page. The tree is
 * rebuilt from Nodes whenever that collection changes or expert mode toggles, and nodes needing
 * more access rights than the dialog has are left out. Selecting a tree node sets SelectedNode,
 * which sets SelectedPage, which places the page in the panel and watches its Changed state to
 * enable Apply. Apply, and OK on closing, run Accept, which checks the selected page first and
 * then every other changed page in the tree, reselecting a page that fails so its errors can be
 * handled.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Obroria.Windows.Forms.Resources;
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;

namespace Obroria.Windows.Forms
{
	public class PropertyDialog : Office2007Form
	{
		public PropertyDialog()
		{
			InitializeComponent();

			// Apply is enabled once the shown page reports a change and disabled again after a
			// successful Accept.
			_applyButton.Enabled = false;

			_treeView.BeforeSelect += TreeViewBeforeSelect;
			_treeView.AfterSelect += TreeViewAfterSelect;
			_treeView.BeforeExpand += TreeViewBeforeExpand;
			_treeView.AfterExpand += TreeViewAfterExpand;
			_treeView.AfterCollapse += TreeViewAfterCollapse;
			// Set after the tree handlers are hooked up; the setter also subscribes to the
			// collection's changes.
			Nodes = new PropertyPageNodeCollection();

			_expertModeCheckBox.CheckedChanged += ExpertModeCheckBoxCheckedChanged;
			// The result of Accept is ignored here; when it fails, Apply simply stays enabled.
			_applyButton.Click += delegate { Accept(); };
		}

		#region Public properties

		public event EventHandler ExpertModeChanged;

		/// <summary>
		/// Gets or sets the collection of property page nodes.
		/// </summary>
		public PropertyPageNodeCollection Nodes
		{
			get { return _nodes; }
			set
			{
				if (_nodes != value)
				{
					// Unsubscribing keeps a replaced collection from rebuilding this dialog's
					// tree.
					if (_nodes != null)
						_nodes.CollectionChanged -= NodesCollectionChanged;
					_nodes = value;
					if (_nodes != null)
						_nodes.CollectionChanged += NodesCollectionChanged;
				}
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="PropertyPageNode"/> that contains the
		/// form/page selected in this property dialog.
		/// </summary>
		public PropertyPageNode SelectedNode
		{
			get { return _selectedNode; }
			set
			{
				if (_selectedNode != value)
				{
					_selectedNode = value;
					// Selecting in the tree raises AfterSelect, which sets this property again
					// with the same node; because _selectedNode is already assigned, the equality
					// guard stops the loop.
					_treeView.SelectedNode = FindTreeNode(_selectedNode);
					SelectedPage = _selectedNode != null ? _selectedNode.PropertyPage : null;
				}
			}
		}

		/// <summary>
		/// Toggles the expert mode of this property dialog.
		/// </summary>
		public bool ExpertMode
		{
			get { return _expertMode; }
			protected set
			{
				if (_expertMode != value)
				{
					_expertMode = value;
					// Leaving expert mode drops the rights to User, so the rebuild below removes
					// pages that need more; entering it does not raise them here.
					if (!_expertMode)
						AccessRights = AccessRights.User;
					// Setting Checked raises CheckedChanged, which sets this property to the same
					// value and is stopped by the guard.
					_expertModeCheckBox.Checked = _expertMode;
					UpdatePropertyTreeControl();
					if (SelectedPage != null)
						SelectedPage.ExpertMode = _expertMode;
					OnExpertModeChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets the access rights of the current user, which determines
		/// the visibility of the PropertyPages in this dialog.
		/// </summary>
		public AccessRights AccessRights
		{
			get { return _accessRights; }
			set { _accessRights = value; }
		}

		/// <summary>
		/// Gets or sets the text for the expert mode check box.
		/// </summary>
		public string ExpertModeName
		{
			get { return _expertModeCheckBox.Text; }
			set { _expertModeCheckBox.Text = value; }
		}

		public PropertyPage SelectedPage
		{
			get { return _selectedPage; }
			set
			{
				if (_selectedPage != value)
				{
					if (_selectedPage != null)
					{
						// The old page is unselected and unhooked, so only the page on display can
						// enable Apply.
						_selectedPage.IsSelected = false;
						_selectedPage.ChangedChanged -= SelectedPageChangedChanged;
					}
					_selectedPage = value;
					if (_selectedPage != null)
					{
						_selectedPage.ChangedChanged += SelectedPageChangedChanged;

						// The page gets the current mode before it is put in the panel and marked
						// selected.
						_selectedPage.ExpertMode = _expertMode;
						_placeholder.Control = _selectedPage;
						_selectedPage.IsSelected = true;
					}
				}
			}
		}

		#endregion

		protected override void OnClosed(EventArgs e)
		{
			if (_selectedPage != null){
				// Clearing the selection on close unhooks this dialog from the last page it
				// showed.
				SelectedPage = null;
			}
			base.OnClosed(e);
		}

		/// <summary>
		/// Returns the node that is selected when the dialog opens.
		/// </summary>
		protected virtual PropertyPageNode DefaultNode
		{
			// The first top-level node, or null when there are no nodes.
			get { return Nodes.Count > 0 ? Nodes[0] : null; }
		}

		/// <summary>
		/// Displays the expert mode login dialog and returns whether the correct password was entered.
		/// </summary>
		protected virtual bool ExpertLogin()
		{
			// Always grants expert mode here; an override can return false to keep the check box
			// off.
			return true;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (DialogResult == DialogResult.OK)
			{
				// Only OK runs Accept; when it fails, the close is cancelled and the dialog stays
				// open.
				if (!Accept()) e.Cancel = true;
			}
		}

		/// <summary>
		/// Refreshes the property tree view control.
		/// </summary>
		protected virtual void UpdatePropertyTreeControl()
		{
			// The current selection is kept only while the current rights still show it; otherwise
			// the default node is chosen below.
			PropertyPageNode selectedNode = SelectedNode != null && AccessRights >= SelectedNode.AccessRights
				? SelectedNode
				: null;

			_treeView.Nodes.Clear();
			foreach (PropertyPageNode node in Nodes)
				AddPropertyTreeNode(_treeView.Nodes, node);

			// Only top-level tree nodes have their stored expanded state restored here.
			foreach (TreeNode tn in _treeView.Nodes)
			{
				PropertyPageNode node = (PropertyPageNode)tn.Tag;
				if (node.Expanded) tn.Expand();
			}

			SelectedNode = selectedNode ?? DefaultNode;
			// The tree was cleared, so its selection is set again even when SelectedNode did not
			// change and its setter did nothing.
			_treeView.SelectedNode = FindTreeNode(_selectedNode);
		}

		/// <summary>
		/// Adds a node to the property tree view control. This function is called recursively.
		/// </summary>
		/// <param name="treeViewNodes">A collection of tree nodes.</param>
		/// <param name="node">The node to add.</param>
		protected void AddPropertyTreeNode(TreeNodeCollection treeViewNodes, PropertyPageNode node)
		{
			// A hidden node hides its whole subtree, because its children are never visited.
			if (AccessRights < node.AccessRights) return;

			TreeNode treeNode = new TreeNode{
				Text = node.Name,
				Tag = node
			};
			treeViewNodes.Add(treeNode);

			foreach (PropertyPageNode n in node.Nodes)
				AddPropertyTreeNode(treeNode.Nodes, n);
		}

		protected virtual void OnBeforeExpandNode(object sender, CancelEventArgs e)
		{
		}

		protected virtual void OnBeforeSelectNode(object sender, CancelEventArgs e)
		{
		}

		protected virtual void OnExpertModeChanged()
		{
			ExpertModeChanged.Raise(this, new EventArgs());
		}

		#region Event sinks

		private void SelectedPageChangedChanged(object sender, EventArgs e)
		{
			// The OR keeps Apply enabled once any change is seen, even if the page later reports
			// no change.
			_applyButton.Enabled |= SelectedPage.Changed;
		}

		private void NodesCollectionChanged(object sender, EventArgs e)
		{
			UpdatePropertyTreeControl();
		}

		private void TreeViewAfterExpand(object sender, TreeViewEventArgs e)
		{
			var node = (PropertyPageNode) e.Node.Tag;
			// The state is stored on the node so that rebuilding the tree can expand it again.
			node.Expanded = true;
		}

		private void TreeViewAfterCollapse(object sender, TreeViewEventArgs e)
		{
			var node = (PropertyPageNode) e.Node.Tag;
			node.Expanded = false;
		}

		private void TreeViewBeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			var arg = new CancelEventArgs();
			// The hook gets the PropertyPageNode as sender, not the tree; setting Cancel stops the
			// tree expanding.
			OnBeforeExpandNode(e.Node.Tag, arg);
			e.Cancel = arg.Cancel;
		}

		private void TreeViewBeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			var arg = new CancelEventArgs();
			OnBeforeSelectNode(e.Node.Tag, arg);
			e.Cancel = arg.Cancel;
		}

		private void TreeViewAfterSelect(object sender, TreeViewEventArgs e)
		{
			SelectedNode = (PropertyPageNode)e.Node.Tag;
		}

		protected virtual void ExpertModeCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (_expertModeCheckBox.Checked)
			{
				// The login is asked only while the dialog is visible, so checking the box before
				// it is shown skips it.
				if (Visible && !ExpertLogin())
				{
					// Unchecking raises this handler again with Checked false, which leaves
					// ExpertMode false.
					_expertModeCheckBox.Checked = false;
					return;
				}
			}
			ExpertMode = _expertModeCheckBox.Checked;
		}

		#endregion

		private bool Accept()
		{
			if (SelectedPage != null && SelectedPage.Changed)
			{
				// The selected page is checked first, so its errors appear before any other page
				// is switched to.
				if (!AcceptNode(SelectedNode)) return false;
			}

			var nodes = Nodes.Traverse();
			foreach (var node in nodes)
			{
				// The selected page was already handled above.
				if (node.PropertyPage == SelectedPage) continue;
				if (node.PropertyPage != null && node.PropertyPage.Changed)
					if (!AcceptNode(node)) return false;
			}

			_applyButton.Enabled = false;
			return true;
		}

		private bool AcceptNode(PropertyPageNode node)
		{
			var page = node.PropertyPage;
			var accepted = page.Accept();
			if (!accepted)
			{
				// A failing node is selected so its page is shown, and HandleErrors then decides
				// whether Accept may carry on.
				SelectedNode = node;
				accepted = page.HandleErrors();
			}
			return accepted;
		}

		protected TreeNode FindTreeNode(PropertyPageNode node)
		{
			return FindTreeNode(_treeView.Nodes, node);
		}

		/// <summary>
		/// Depth-first search comparing each tree node's Tag with the node by reference; returns
		/// null when the node is not in the tree, for example when it is hidden by access rights.
		/// </summary>
		private static TreeNode FindTreeNode(TreeNodeCollection treeNodes, PropertyPageNode node)
		{
			foreach (TreeNode tn in treeNodes)
			{
				var n = (PropertyPageNode)tn.Tag;
				if (n == node) return tn;
				if (tn.Nodes != null)
				{
					var x = FindTreeNode(tn.Nodes, node);
					if (x != null) return x;
				}
			}
			return null;
		}

		#region Designer

		protected TreeView _treeView;
		protected DummyPanel _placeholder;
		protected ButtonX _okButton;
		protected ButtonX _cancelButton;
		private CheckBoxX _expertModeCheckBox;
		private ButtonX _applyButton;

		private PropertyPageNodeCollection _nodes;
		private PropertyPageNode _selectedNode;
		private PropertyPage _selectedPage;
		private bool _expertMode;
		private AccessRights _accessRights;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			_treeView = new System.Windows.Forms.TreeView();
			_okButton = new ButtonX();
			_cancelButton = new ButtonX();
			_placeholder = new DummyPanel();
			_expertModeCheckBox = new DevComponents.DotNetBar.Controls.CheckBoxX();
			_applyButton = new ButtonX();
			SuspendLayout();
			// _treeView
			_treeView.Anchor = (((AnchorStyles.Top | AnchorStyles.Bottom)
			                     | AnchorStyles.Left));
			_treeView.HideSelection = false;
			_treeView.HotTracking = true;
			_treeView.Location = new System.Drawing.Point(0, 3);
			_treeView.Name = "_treeView";
			_treeView.Size = new System.Drawing.Size(200, 342);
			_treeView.TabIndex = 0;
			// _okButton
			_okButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			_okButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			_okButton.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
			_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			_okButton.Location = new System.Drawing.Point(385, 333);
			_okButton.Name = "_okButton";
			_okButton.Size = new System.Drawing.Size(75, 23);
			_okButton.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
			_okButton.TabIndex = 1;
			_okButton.Text = "Ok";
			// _cancelButton
			_cancelButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			_cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			_cancelButton.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
			_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			_cancelButton.Location = new System.Drawing.Point(466, 333);
			_cancelButton.Name = "_cancelButton";
			_cancelButton.Size = new System.Drawing.Size(75, 23);
			_cancelButton.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
			_cancelButton.TabIndex = 2;
			_cancelButton.Text = "Cancel";
			// _placeholder
			_placeholder.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom)
			                                      | AnchorStyles.Left | AnchorStyles.Right));
			_placeholder.Control = null;
			_placeholder.Location = new System.Drawing.Point(220, 3);
			_placeholder.Name = "_placeholder";
			_placeholder.Size = new System.Drawing.Size(402, 315);
			_placeholder.TabIndex = 5;
			_placeholder.Text = "dummyPanel1";
			// _expertModeCheckBox
			_expertModeCheckBox.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			_expertModeCheckBox.BackgroundStyle.Class = "";
			_expertModeCheckBox.BackgroundStyle.CornerType = DevComponents.DotNetBar.eCornerType.Square;
			_expertModeCheckBox.Location = new System.Drawing.Point(0, 347);
			_expertModeCheckBox.Name = "_expertModeCheckBox";
			_expertModeCheckBox.Size = new System.Drawing.Size(200, 18);
			_expertModeCheckBox.TabIndex = 4;
			_expertModeCheckBox.Text = "Expert mode";
			// _applyButton
			_applyButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			_applyButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			_applyButton.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
			_applyButton.Location = new System.Drawing.Point(547, 333);
			_applyButton.Name = "_applyButton";
			_applyButton.Size = new System.Drawing.Size(75, 23);
			_applyButton.Style = DevComponents.DotNetBar.eDotNetBarStyle.StyleManagerControlled;
			_applyButton.TabIndex = 3;
			_applyButton.Text = "Apply";
			// PropertyDialog
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(634, 368);
			Controls.Add(_applyButton);
			Controls.Add(_expertModeCheckBox);
			Controls.Add(_cancelButton);
			Controls.Add(_okButton);
			Controls.Add(_placeholder);
			Controls.Add(_treeView);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "PropertyDialog";
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Properties";
			ResumeLayout(false);

		}
		#endregion
	}
}
