/*
 * Asks for a password and accepts it only if the hash code of the typed text is in PasswordList.
 * Closing with OK runs CheckPassword. On a mismatch it warns, then cancels the close and clears
 * the box until the failure count reaches MaxTrials. On a match it records the position in
 * AccessIndex and clears AccessDenied. After ShowDialog, callers read AccessDenied and AccessIndex
 * rather than relying only on the dialog result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
    public class LoginDialog : DevComponents.DotNetBar.Office2007Form
    {
        /// <summary>
        /// Kept across showings of the same instance and reset only by a successful check.
        /// </summary>
        private int _failedCounter;

        public LoginDialog()
        {
            AccessDeniedMessageCaption = "Login";
            AccessDeniedMessage = "Incorrect password.";

            this.PasswordList = new List<int>();
            this.AccessDenied = true;
            this.AccessIndex = -1;
            // Int32.MaxValue lets failures repeat without practical limit.
            this.MaxTrials = Int32.MaxValue;

            InitializeComponent();
        }

        /// <summary>
        /// Show when Access is Denied
        /// </summary>
        public string AccessDeniedMessageCaption { get; set; }

        /// <summary>
        /// Message Access is Denied
        /// </summary>
        public string AccessDeniedMessage { get; set; }

        /// <summary>
        /// Enabled Password
        /// </summary>
        public List<int> PasswordList { get; private set; }

        /// <summary>
        /// Total times for show login
        /// </summary>
        public int MaxTrials { get; set; }

        /// <summary>
        /// If true access is denied
        /// </summary>
        public bool AccessDenied { get; private set; }

        /// <summary>
        /// Index of password entered
        /// </summary>
        public int AccessIndex { get; private set; }

        /// <summary>
        /// Hash of result password
        /// </summary>
        public int PasswordHash
        {
            // The same String.GetHashCode value that OnClosing compares, so a stored entry can be
            // produced by reading this property after typing a password.
            get { return _passwordBox.Text.GetHashCode(); }
        }

        protected override void OnShown(EventArgs e)
        {
            // Reset on each showing so an earlier success does not carry over.
            this.AccessDenied = true;

            base.OnShown(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.DialogResult == DialogResult.OK)
            {
                if (!this.CheckPassword(_passwordBox.Text.GetHashCode()))
                {
                    DevComponents.DotNetBar.MessageBoxEx.Show(this.AccessDeniedMessage,
                        this.AccessDeniedMessageCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // With MaxTrials 3, the first two failures cancel the close; on the third the
                    // counter reaches 3, so the dialog closes with an OK result while AccessDenied
                    // stays true.
                    if (++_failedCounter < this.MaxTrials)
                    {
                        e.Cancel = true;
                        _passwordBox.Text = "";
                        _passwordBox.Focus();
                    }
                }
                else
                {
                    _failedCounter = 0;
                    this.AccessDenied = false;
                }
            }
            base.OnClosing(e);
        }

        private bool CheckPassword(int passwordHashCode)
        {
            // Linear search returning the first match, so duplicate hashes resolve to the lowest
            // index; an empty list always denies.
            for (int i = 0; i < this.PasswordList.Count; i++)
            {
                if (this.PasswordList[i] == passwordHashCode)
                {
                    this.AccessIndex = i;
                    return true;
                }
            }
            this.AccessIndex = -1;
            return false;
        }

        // Fields
        private Obroria.DotNetBar.LabelX _passwordLabel;
        private System.Windows.Forms.TextBox _passwordBox;
        private DevComponents.DotNetBar.ButtonX _okButton;
        private DevComponents.DotNetBar.ButtonX _cancelButton;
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
            this._passwordBox = new System.Windows.Forms.TextBox();
            this._okButton = new DevComponents.DotNetBar.ButtonX();
            this._cancelButton = new DevComponents.DotNetBar.ButtonX();
            this._passwordLabel = new Obroria.DotNetBar.LabelX();
            this.SuspendLayout();
            // 
            // _passwordBox
            // 
            this._passwordBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._passwordBox.Location = new System.Drawing.Point(74, 6);
            this._passwordBox.Name = "_passwordBox";
            this._passwordBox.PasswordChar = '•';
            this._passwordBox.Size = new System.Drawing.Size(231, 20);
            this._passwordBox.TabIndex = 1;
            this._passwordBox.UseSystemPasswordChar = true;
            // 
            // _okButton
            // 
            this._okButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueOrb;
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Location = new System.Drawing.Point(149, 36);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 2;
            this._okButton.Text = "&Ok";
            // 
            // _cancelButton
            // 
            this._cancelButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.ColorTable = DevComponents.DotNetBar.eButtonColor.BlueOrb;
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(230, 36);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 3;
            this._cancelButton.Text = "Cancel";
            // 
            // _passwordLabel
            // 
            this._passwordLabel.AutoSize = true;
            this._passwordLabel.Location = new System.Drawing.Point(12, 9);
            this._passwordLabel.Name = "_passwordLabel";
            this._passwordLabel.Size = new System.Drawing.Size(56, 13);
            this._passwordLabel.TabIndex = 0;
            this._passwordLabel.Text = "Password:";
            // 
            // LoginDialog
            // 
            this.AcceptButton = this._okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(320, 71);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._passwordBox);
            this.Controls.Add(this._passwordLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Login";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
