/*
 * Asks the user for a preset file name and validates it before the dialog may close with OK. Path
 * joins PresetsDirectory with the typed name, adding PresetExtension when the name lacks it.
 * OnClosing runs CheckFileName only for an OK result. On failure it cancels the close and
 * reselects the text so the user can retype. Callers set PresetsDirectory, PresetExtension and
 * DefaultName before showing the dialog; DefaultText goes into the message wording and captions.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DevComponents.DotNetBar;

namespace Obroria.DotNetBar.Dialogs
{
    public class SavePresetDialog : Office2007Form
    {
        // Methods
        public SavePresetDialog(string caption = "Save Preset", string defaultText = "Preset")
        {
            InitializeComponent();
            Text = caption;
            DefaultText = defaultText;
        }

        // Properties
        public override sealed string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        public string PresetsDirectory { get; set; }

        public string PresetExtension { get; set; }

        public string DefaultText { get; set; }

        public string DefaultName { get; set; }

        public string Path
        {
            get
            {
                // Returns null until both the directory and the extension are set; File.Exists
                // then returns false for that null, so CheckFileName shows no overwrite prompt.
                if (String.IsNullOrWhiteSpace(this.PresetsDirectory) || String.IsNullOrWhiteSpace(this.PresetExtension))
                    return null;

                // The extension is matched with or without a leading dot, ignoring case: with
                // "xml", "Foo" becomes "Foo.xml" while "Foo.XML" is kept as typed.
                string extension = this.PresetExtension.StartsWith(".") ? this.PresetExtension : "." + this.PresetExtension;
                string presetFilename = _filenameBox.Text.EndsWith(extension, StringComparison.OrdinalIgnoreCase)
                    ? _filenameBox.Text
                    : _filenameBox.Text + extension;
                return System.IO.Path.Combine(PresetsDirectory, presetFilename);
            }
        }

        // Overrides
        protected override void OnShown(EventArgs e)
        {
            // DefaultName replaces whatever was typed on each showing, and selecting it all lets
            // the first keystroke overwrite it.
            _filenameBox.Text = this.DefaultName;
            _filenameBox.Focus();
            _filenameBox.SelectAll();
            base.OnShown(e);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Only an OK result is validated; cancelling or closing the window skips all checks.
            if (this.DialogResult == DialogResult.OK)
            {
                if (!this.CheckFileName())
                {
                    _filenameBox.Focus();
                    _filenameBox.SelectAll();
                    e.Cancel = true;
                }
            }
            base.OnClosing(e);
        }

        // New methods
        protected bool CheckFileName()
        {
            // The first invalid character found is reported and ends the check before the
            // overwrite and empty-name tests run.
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                if (_filenameBox.Text.Contains(c.ToString()))
                {
                    ShowInvalidFilenameChar(c);
                    return false;
                }
            }
            if (File.Exists(this.Path))
            {
                // Answering No keeps the dialog open; Yes lets it close with OK.
                if (this.ShowOverwritePrompt() == DialogResult.No)
                {
                    return false;
                }
            }
            if (String.IsNullOrEmpty(_filenameBox.Text))
                return false;
            return true;
        }

        /// <summary>
        /// Virtual so a subclass can replace the message box; the return value is not consulted.
        /// </summary>
        protected virtual void ShowInvalidFilenameChar(char invalidChar)
        {
            MessageBoxEx.Show(String.Format(this.DefaultText + " name contains invalid character ({0})", invalidChar),
                            "Save " + this.DefaultText, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Only a No result blocks closing, so an override returning anything else allows the
        /// overwrite.
        /// </summary>
        protected virtual DialogResult ShowOverwritePrompt()
        {
            return MessageBoxEx.Show(String.Format("{0} already exists.\nDo you want to overwrite file?", _filenameBox.Text),
                            "Save " + this.DefaultText, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
        }

        // Fields
        private LabelX _label;
        private TextBox _filenameBox;
        private ButtonX _saveButton;
        private ButtonX _cancelButton;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._filenameBox = new TextBox();
            this._saveButton = new ButtonX();
            this._cancelButton = new ButtonX();
            this._label = new LabelX();
            this.SuspendLayout();
            // 
            // _filenameBox
            // 
            this._filenameBox.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this._filenameBox.Location = new System.Drawing.Point(56, 6);
            this._filenameBox.Name = "_filenameBox";
            this._filenameBox.Size = new System.Drawing.Size(249, 20);
            this._filenameBox.TabIndex = 1;
            // 
            // _saveButton
            // 
            this._saveButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this._saveButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this._saveButton.ColorTable = eButtonColor.BlueOrb;
            this._saveButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._saveButton.Location = new System.Drawing.Point(149, 36);
            this._saveButton.Name = "_saveButton";
            this._saveButton.Size = new System.Drawing.Size(75, 23);
            this._saveButton.TabIndex = 2;
            this._saveButton.Text = "&Save";
            // 
            // _cancelButton
            // 
            this._cancelButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this._cancelButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this._cancelButton.ColorTable = eButtonColor.BlueOrb;
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(230, 36);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 3;
            this._cancelButton.Text = "&Cancel";
            // 
            // _label
            // 
            this._label.AutoSize = true;
            this._label.Location = new System.Drawing.Point(12, 9);
            this._label.Name = "_label";
            this._label.Size = new System.Drawing.Size(38, 13);
            this._label.TabIndex = 0;
            this._label.Text = "Name:";
            // 
            // SavePresetDialog
            // 
            this.AcceptButton = this._saveButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(320, 71);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._saveButton);
            this.Controls.Add(this._filenameBox);
            this.Controls.Add(this._label);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SavePresetDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
