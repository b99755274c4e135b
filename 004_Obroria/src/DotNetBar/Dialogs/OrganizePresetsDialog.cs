using DevComponents.DotNetBar;
using Obroria.DotNetBar.Properties;
using Obroria.Windows.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Obroria.DotNetBar.Dialogs
{
    /// <summary>
    /// Lists the preset files in PresetDirectory and deletes the selected ones after the user
    /// confirms.
    /// </summary>
    public class OrganizePresetsDialog : Office2007Form
	{
		private ButtonX _okButton;
		private ButtonX _deleteButton;
		private ListViewEx _listView;

		private IContainer components = null;

		public OrganizePresetsDialog(string menuText = "Organize Presets", string defaultText = "Preset(s)")
		{
			InitializeComponent();

			Text = menuText;
		    DefaultText = defaultText;
		}

		public sealed override string Text
		{
			get { return base.Text; }
			set { base.Text = value; }
		}

	    public string PresetDirectory { get; set; }

	    public string PresetExtension { get; set; }

        public string DefaultText { get; set; }

		private void DeleteButtonClick(object sender, EventArgs e)
		{
			DeleteSelectedItems();
		}

		private void UpdateListItems()
		{
			_listView.Items.Clear();
            
            // PresetDirectory and PresetExtension must be set before the dialog is shown. Item
            // text is the name without extension, and Tag holds the full path.
            List<string> files = Directory.GetFiles(PresetDirectory, "*." + PresetExtension).ToList();
			foreach (var file in files)
			{
				var item = new ListViewItem(Path.GetFileNameWithoutExtension(file)) {Tag = file};
                _listView.Items.Add(item);
			}
		}

		private void DeleteSelectedItems()
		{
			System.Windows.Forms.ListView.SelectedListViewItemCollection items = _listView.SelectedItems;

			// With nothing selected, no prompt is shown and nothing is deleted.
			if (items.Count == 0)
				return;

			if (ShowConfirmationPrompt() != DialogResult.Yes)
				return;

			foreach (ListViewItem item in items)
			{
				string filename = (string) item.Tag;
				File.Delete(filename);
			}

			// The list is rebuilt from disk instead of removing items inside the loop, so the
			// selection is never changed while it is being enumerated.
			UpdateListItems();
		}

		protected override void OnShown(EventArgs e)
		{
			// Loaded on Shown, so properties set after construction are used.
			UpdateListItems();
			base.OnShown(e);
		}

		/// <summary>
		/// Virtual so the prompt can be replaced. Only DialogResult.Yes lets the deletion go ahead.
		/// </summary>
		protected virtual DialogResult ShowConfirmationPrompt()
		{
			return MessageBoxEx.Show(
				"Are you sure you want to delete the selected " + DefaultText + "?",
				"Delete " + DefaultText,
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Exclamation);
		}

		private void ListViewKeyDown(object sender, KeyEventArgs e)
		{
            if(e.KeyData == Keys.Delete)
    			DeleteSelectedItems();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this._okButton = new DevComponents.DotNetBar.ButtonX();
			this._deleteButton = new DevComponents.DotNetBar.ButtonX();
			this._listView = new Obroria.Windows.Forms.ListViewEx();
			this.SuspendLayout();
			// 
			// _okButton
			// 
			this._okButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this._okButton.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Location = new System.Drawing.Point(230, 289);
			this._okButton.Name = "_okButton";
			this._okButton.Size = new System.Drawing.Size(75, 23);
			this._okButton.TabIndex = 2;
			this._okButton.Text = "&Ok";
			// 
			// _deleteButton
			// 
			this._deleteButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
			this._deleteButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._deleteButton.ColorTable = DevComponents.DotNetBar.eButtonColor.OrangeWithBackground;
			this._deleteButton.Image = Properties.Resources.Delete_16x16;
			this._deleteButton.Location = new System.Drawing.Point(12, 289);
			this._deleteButton.Name = "_deleteButton";
			this._deleteButton.Size = new System.Drawing.Size(28, 23);
			this._deleteButton.TabIndex = 3;
			this._deleteButton.Click += new System.EventHandler(this.DeleteButtonClick);
			// 
			// _listView
			// 
			this._listView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this._listView.FullRowSelect = true;
			this._listView.HideSelection = false;
			this._listView.Location = new System.Drawing.Point(12, 12);
			this._listView.Name = "_listView";
			this._listView.Size = new System.Drawing.Size(293, 271);
			this._listView.TabIndex = 4;
			this._listView.UseCompatibleStateImageBehavior = false;
			this._listView.View = System.Windows.Forms.View.List;
			this._listView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ListViewKeyDown);
			// 
			// OrganizePresetsDialog
			// 
			this.AcceptButton = this._okButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(317, 324);
			this.Controls.Add(this._listView);
			this.Controls.Add(this._deleteButton);
			this.Controls.Add(this._okButton);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OrganizePresetsDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		#endregion
	}
}
