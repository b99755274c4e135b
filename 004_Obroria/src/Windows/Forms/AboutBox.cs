using DevComponents.DotNetBar;
using Obroria.Reflection;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Obroria.Windows.Forms
{
    public class AboutBox : Office2007Form
    {
        #region Private members

        string _productName;
        string _productVersion;
        string _copyright;
        Obroria.DotNetBar.LabelX copyright;
        Obroria.DotNetBar.LabelX productName;
        ButtonX okButton;
        Obroria.DotNetBar.LabelX productVersion;

        private System.ComponentModel.IContainer components = null;
        private PictureBox pictureBox;

        #endregion

        public AboutBox()
        {
            // Must run first, because the setters below write to label fields that are null until
            // the controls are created.
            InitializeComponent();

            AssemblyInfo assemblyInfo = new AssemblyInfo(System.Reflection.Assembly.GetEntryAssembly());
            this.ProductName = assemblyInfo.Product;

            string[] versionParts = assemblyInfo.FileVersion.Split('.');
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("{0}.{1}", versionParts[0], versionParts[1]);
            builder.AppendFormat(" (Build {0})", versionParts[2]);
            this.ProductVersion = builder.ToString();

            this.Copyright = assemblyInfo.Copyright;
        }

        #region Public properties

        public string ProductName
        {
            get { return _productName; }
            set
            {
                _productName = value;
                this.productName.Text = _productName;
            }
        }

        public string ProductVersion
        {
            get { return _productVersion; }
            set
            {
                _productVersion = value;
                if (!string.IsNullOrEmpty(_productVersion))
                    _productVersion = "Version " + _productVersion;
                this.productVersion.Text = _productVersion;
            }
        }

        public string Copyright
        {
            get { return _copyright; }
            set
            {
                _copyright = value;
                // Null or empty text is left as is, so the label is blank rather than showing only
                // the suffix.
                if (!string.IsNullOrEmpty(_copyright))
                    _copyright += ". All rights reserved.";
                this.copyright.Text = _copyright;
            }
        }

        /// <summary>
        /// Passes straight through to the picture box; no image is set by default.
        /// </summary>
        public Image Image
        {
            get { return this.pictureBox.Image; }
            set { this.pictureBox.Image = value; }
        }

        #endregion

        #region Private methods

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
            this.okButton = new DevComponents.DotNetBar.ButtonX();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.copyright = new Obroria.DotNetBar.LabelX();
            this.productVersion = new Obroria.DotNetBar.LabelX();
            this.productName = new Obroria.DotNetBar.LabelX();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();

            // 
            // okButton
            // 
            this.okButton.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(147, 83);
            this.okButton.MaximumSize = new System.Drawing.Size(75, 23);
            this.okButton.MinimumSize = new System.Drawing.Size(75, 23);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "Ok";
            // 
            // pictureBox
            // 
            this.pictureBox.Location = new System.Drawing.Point(12, 16);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(32, 32);
            this.pictureBox.TabIndex = 4;
            this.pictureBox.TabStop = false;
            // 
            // copyright
            // 
            this.copyright.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.copyright.Location = new System.Drawing.Point(64, 46);
            this.copyright.Name = "copyright";
            this.copyright.Size = new System.Drawing.Size(292, 13);
            this.copyright.TabIndex = 2;
            this.copyright.UseMnemonic = false;
            // 
            // productVersion
            // 
            this.productVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.productVersion.Location = new System.Drawing.Point(64, 31);
            this.productVersion.Name = "productVersion";
            this.productVersion.Size = new System.Drawing.Size(292, 13);
            this.productVersion.TabIndex = 1;
            this.productVersion.UseMnemonic = false;
            // 
            // productName
            // 
            this.productName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.productName.Location = new System.Drawing.Point(64, 16);
            this.productName.Name = "productName";
            this.productName.Size = new System.Drawing.Size(292, 13);
            this.productName.TabIndex = 0;
            this.productName.UseMnemonic = false;
            // 
            // AboutBox
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(368, 119);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.copyright);
            this.Controls.Add(this.productVersion);
            this.Controls.Add(this.productName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
