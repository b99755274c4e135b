using System;
using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
	/// <summary>
	/// Property dialog whose top-level nodes become buttons in a left navigation pane. The tree
	/// shows the children of the chosen node.
	/// </summary>
	public class ToolsDialog : PropertyDialog
	{

		#region Form Layout

		private System.ComponentModel.IContainer components = null;

		public ToolsDialog()
		{
			InitializeComponent();

			// Moves the tree from the form's controls into the navigation pane's panel, which it
			// fills.
			_treeView.Parent = _navigationPanePanel;
			_treeView.Dock = DockStyle.Fill;
		}

		protected override void UpdatePropertyTreeControl()
		{
			_navigationPane.Items.Clear();
			// Rebuilds from scratch, which also discards the designer's placeholder buttons.
			_treeView.Nodes.Clear();

			DevComponents.DotNetBar.ButtonItem[] buttons =
				new DevComponents.DotNetBar.ButtonItem[Nodes.Count];
			int index = 0;

			foreach (PropertyPageNode node in Nodes)
			{
				DevComponents.DotNetBar.ButtonItem item =
			 new DevComponents.DotNetBar.ButtonItem()
			 {
				 Name = node.Name,
				 Text = node.Name,
				 Image = node.Image,
				 ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText,
				 OptionGroup = "navBar",
				 Tag = node
			 };

				item.Click += ButtonClick;
				buttons[index++] = item;
				// Until a button is clicked, the tree lists the children of every top-level node
				// together.
				foreach (PropertyPageNode childNode in node.Nodes)

					AddPropertyTreeNode(_treeView.Nodes, childNode);
			}
			// The array holds exactly one button per node. The shared OptionGroup keeps only one
			// button checked at a time.
			_navigationPane.Items.AddRange(buttons);
			_treeView.SelectedNode = FindTreeNode(SelectedNode);
		}

		private void ButtonClick(object sender, EventArgs e)
		{
			// Tag holds the node assigned in UpdatePropertyTreeControl.
			PropertyPageNode node = (PropertyPageNode)(sender as DevComponents.DotNetBar.ButtonItem).Tag;
			_treeView.Nodes.Clear();
			foreach (PropertyPageNode childNode in node.Nodes)
				AddPropertyTreeNode(_treeView.Nodes, childNode);
			_treeView.SelectedNode = FindTreeNode(SelectedNode);
		}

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

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources =
				new System.ComponentModel.ComponentResourceManager(typeof(ToolsDialog));
			this._navigationPane = new DevComponents.DotNetBar.NavigationPane();
			this._navigationPanePanel = new DevComponents.DotNetBar.NavigationPanePanel();
			this.buttonItem4 = new DevComponents.DotNetBar.ButtonItem();
			this.buttonItem3 = new DevComponents.DotNetBar.ButtonItem();
			this._navigationPane.SuspendLayout();
			this.SuspendLayout();
			// 
			// _treeView
			// 
			this._treeView.LineColor = System.Drawing.Color.Black;
			this._treeView.Location = new System.Drawing.Point(200, 0);
			this._treeView.Size = new System.Drawing.Size(200, 366);
			// 
			// _placeholder
			// 
			this._placeholder.Location = new System.Drawing.Point(400, 0);
			this._placeholder.Size = new System.Drawing.Size(232, 315);
			// 
			// _okButton
			// 
			this._okButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this._okButton.Location = new System.Drawing.Point(466, 332);
			// 
			// _cancelButton
			// 
			this._cancelButton.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this._cancelButton.Location = new System.Drawing.Point(547, 332);
			// 
			// _navigationPane
			// 
			this._navigationPane.ConfigureAddRemoveVisible = false;
			this._navigationPane.ConfigureItemVisible = false;
			this._navigationPane.ConfigureNavOptionsVisible = false;
			this._navigationPane.ConfigureShowHideVisible = false;
			this._navigationPane.Controls.Add(this._navigationPanePanel);
			this._navigationPane.Dock = System.Windows.Forms.DockStyle.Left;
			this._navigationPane.ItemPaddingBottom = 2;
			this._navigationPane.ItemPaddingTop = 2;
			this._navigationPane.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
			this.buttonItem4,
			this.buttonItem3});
			this._navigationPane.Location = new System.Drawing.Point(0, 0);
			this._navigationPane.Name = "_navigationPane";
			this._navigationPane.NavigationBarHeight = 102;
			this._navigationPane.Padding = new System.Windows.Forms.Padding(1);
			this._navigationPane.Size = new System.Drawing.Size(200, 366);
			this._navigationPane.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
			this._navigationPane.TabIndex = 1;
			this._navigationPane.TitleButtonAlignment = DevComponents.DotNetBar.eTitleButtonAlignment.Near;
			// 
			// 
			// 
			this._navigationPane.TitlePanel.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
			this._navigationPane.TitlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this._navigationPane.TitlePanel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._navigationPane.TitlePanel.Location = new System.Drawing.Point(1, 1);
			this._navigationPane.TitlePanel.Name = "panelTitle";
			this._navigationPane.TitlePanel.Size = new System.Drawing.Size(198, 24);
			this._navigationPane.TitlePanel.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.NavigationPaneGradientBackground;
			this._navigationPane.TitlePanel.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.NavigationPaneGradientBackground2;
			this._navigationPane.TitlePanel.Style.Border = DevComponents.DotNetBar.eBorderType.RaisedInner;
			this._navigationPane.TitlePanel.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarDockedBorder;
			this._navigationPane.TitlePanel.Style.BorderSide = DevComponents.DotNetBar.eBorderSide.Top;
			this._navigationPane.TitlePanel.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.NavigationPaneForeColor;
			this._navigationPane.TitlePanel.Style.GradientAngle = 90;
			this._navigationPane.TitlePanel.Style.MarginLeft = 4;
			this._navigationPane.TitlePanel.TabIndex = 0;
			this._navigationPane.TitlePanel.Text = "buttonItem4";
			// 
			// _navigationPanePanel
			// 
			this._navigationPanePanel.ColorScheme.DockSiteBackColorGradientAngle = 0;
			this._navigationPanePanel.ColorScheme.ItemDesignTimeBorder = System.Drawing.Color.Black;
			this._navigationPanePanel.ColorSchemeStyle = DevComponents.DotNetBar.eDotNetBarStyle.Office2007;
			this._navigationPanePanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._navigationPanePanel.Location = new System.Drawing.Point(1, 1);
			this._navigationPanePanel.Name = "_navigationPanePanel";
			this._navigationPanePanel.ParentItem = null;
			this._navigationPanePanel.Size = new System.Drawing.Size(198, 262);
			// 
			// 
			// 
			this._navigationPanePanel.Style.Alignment = System.Drawing.StringAlignment.Center;
			this._navigationPanePanel.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.NavigationPanePanelGradientBackground;
			this._navigationPanePanel.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.NavigationPanePanelGradientBackground2;
			this._navigationPanePanel.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this._navigationPanePanel.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.NavigationPanePanelForeColor;
			this._navigationPanePanel.Style.GradientAngle = 90;
			this._navigationPanePanel.TabIndex = 2;
			// 
			// buttonItem4
			// 
			this.buttonItem4.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.buttonItem4.Checked = true;
			this.buttonItem4.Image = ((System.Drawing.Image)(resources.GetObject("buttonItem4.Image")));
			this.buttonItem4.Name = "buttonItem4";
			this.buttonItem4.OptionGroup = "navBar";
			this.buttonItem4.Text = "buttonItem4";
			// 
			// buttonItem3
			// 
			this.buttonItem3.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.buttonItem3.Image = ((System.Drawing.Image)(resources.GetObject("buttonItem3.Image")));
			this.buttonItem3.Name = "buttonItem3";
			this.buttonItem3.OptionGroup = "navBar";
			this.buttonItem3.Text = "buttonItem3";
			// 
			// ToolsDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(632, 366);
			this.Controls.Add(this._navigationPane);
			this.Name = "ToolsDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Tools";
			this.Controls.SetChildIndex(this._navigationPane, 0);
			this.Controls.SetChildIndex(this._treeView, 0);
			this.Controls.SetChildIndex(this._placeholder, 0);
			this.Controls.SetChildIndex(this._okButton, 0);
			this.Controls.SetChildIndex(this._cancelButton, 0);
			this._navigationPane.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		#endregion

		private DevComponents.DotNetBar.ButtonItem buttonItem3;
		private DevComponents.DotNetBar.NavigationPane _navigationPane;
		private DevComponents.DotNetBar.NavigationPanePanel _navigationPanePanel;
		private DevComponents.DotNetBar.ButtonItem buttonItem4;
	}
}
