using System;
using System.Drawing;
using Obroria.Api.DentalScanner741;

namespace ScannerSimulator
{
    partial class DentalScanner
    {
        internal class Page
        {
            public Bitmap Clip { get; set; }
            public Point Origin { get; set; }
            public short[] Previews;

            public Page()
            {
            }
        }


        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Timer timerWork;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.Button button0;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox textBoxPath4;
        private System.Windows.Forms.Button buttonSelect4;
        private System.Windows.Forms.TextBox textBoxPath3;
        private System.Windows.Forms.Button buttonSelect3;
        private System.Windows.Forms.TextBox textBoxPath2;
        private System.Windows.Forms.Button buttonSelect2;
        private System.Windows.Forms.TextBox textBoxPath1;
        private System.Windows.Forms.Button buttonSelect1;
        private System.Windows.Forms.Button buttonFoile4;
        private System.Windows.Forms.Button buttonFoile3;
        private System.Windows.Forms.Button buttonFoile2;
        private System.Windows.Forms.Button buttonFoile1;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.PictureBox Display;
        private System.Windows.Forms.PictureBox Tray;
        private System.Windows.Forms.Timer timerScan;
        private System.Windows.Forms.ProgressBar progressBarTray;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.TextBox textBoxInsertedFoil;
        private System.Windows.Forms.Timer timerProgressBar;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button buttonNoLAN_Lock;
        private System.Windows.Forms.Button buttonNoHostLock;
        private System.Windows.Forms.Button buttonNoHost;
        private System.Windows.Forms.Button buttonNoLAN;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Timer timerInit;

        public int _DisplayBacklightBrightness = 20;
        int _ledIntervall = 50;
        int _SetButtonSensitivity = 4;
        Page[] _DisplayMemory;


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DentalScanner));
            this.timerWork = new System.Windows.Forms.Timer(this.components);
            this.button0 = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.buttonNoHost = new System.Windows.Forms.Button();
            this.buttonNoLAN = new System.Windows.Forms.Button();
            this.buttonNoHostLock = new System.Windows.Forms.Button();
            this.buttonNoLAN_Lock = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.Tray = new System.Windows.Forms.PictureBox();
            this.textBoxInsertedFoil = new System.Windows.Forms.TextBox();
            this.progressBarTray = new System.Windows.Forms.ProgressBar();
            this.Display = new System.Windows.Forms.PictureBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.textBoxPath4 = new System.Windows.Forms.TextBox();
            this.buttonSelect4 = new System.Windows.Forms.Button();
            this.textBoxPath3 = new System.Windows.Forms.TextBox();
            this.buttonSelect3 = new System.Windows.Forms.Button();
            this.textBoxPath2 = new System.Windows.Forms.TextBox();
            this.buttonSelect2 = new System.Windows.Forms.Button();
            this.textBoxPath1 = new System.Windows.Forms.TextBox();
            this.buttonSelect1 = new System.Windows.Forms.Button();
            this.buttonFoile4 = new System.Windows.Forms.Button();
            this.buttonFoile3 = new System.Windows.Forms.Button();
            this.buttonFoile2 = new System.Windows.Forms.Button();
            this.buttonFoile1 = new System.Windows.Forms.Button();
            this.timerScan = new System.Windows.Forms.Timer(this.components);
            this.timerProgressBar = new System.Windows.Forms.Timer(this.components);
            this.timerInit = new System.Windows.Forms.Timer(this.components);
            this.groupBox1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Tray)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Display)).BeginInit();
            this.groupBox5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // timerWork
            // 
            this.timerWork.Enabled = true;
            this.timerWork.Tick += new System.EventHandler(this.timerWork_Tick);
            // 
            // button0
            // 
            this.button0.Location = new System.Drawing.Point(19, 297);
            this.button0.Name = "button0";
            this.button0.Size = new System.Drawing.Size(83, 43);
            this.button0.TabIndex = 0;
            this.button0.UseVisualStyleBackColor = true;
            this.button0.Click += new System.EventHandler(this.button0_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupBox4);
            this.groupBox1.Controls.Add(this.button3);
            this.groupBox1.Controls.Add(this.button2);
            this.groupBox1.Controls.Add(this.button1);
            this.groupBox1.Controls.Add(this.groupBox3);
            this.groupBox1.Controls.Add(this.Display);
            this.groupBox1.Controls.Add(this.button0);
            this.groupBox1.Controls.Add(this.groupBox5);
            this.groupBox1.Location = new System.Drawing.Point(4, 155);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(496, 442);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Scanner";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.buttonNoHost);
            this.groupBox4.Controls.Add(this.buttonNoLAN);
            this.groupBox4.Controls.Add(this.buttonNoHostLock);
            this.groupBox4.Controls.Add(this.buttonNoLAN_Lock);
            this.groupBox4.Location = new System.Drawing.Point(304, 352);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(184, 84);
            this.groupBox4.TabIndex = 16;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Lost image screen";
            // 
            // buttonNoHost
            // 
            this.buttonNoHost.Location = new System.Drawing.Point(95, 51);
            this.buttonNoHost.Name = "buttonNoHost";
            this.buttonNoHost.Size = new System.Drawing.Size(83, 26);
            this.buttonNoHost.TabIndex = 17;
            this.buttonNoHost.Text = "No Host";
            this.buttonNoHost.UseVisualStyleBackColor = true;
            this.buttonNoHost.Click += new System.EventHandler(this.buttonNoHost_Click);
            // 
            // buttonNoLAN
            // 
            this.buttonNoLAN.Location = new System.Drawing.Point(6, 51);
            this.buttonNoLAN.Name = "buttonNoLAN";
            this.buttonNoLAN.Size = new System.Drawing.Size(83, 26);
            this.buttonNoLAN.TabIndex = 16;
            this.buttonNoLAN.Text = "No LAN";
            this.buttonNoLAN.UseVisualStyleBackColor = true;
            this.buttonNoLAN.Click += new System.EventHandler(this.buttonNoLAN_Click);
            // 
            // buttonNoHostLock
            // 
            this.buttonNoHostLock.Location = new System.Drawing.Point(95, 19);
            this.buttonNoHostLock.Name = "buttonNoHostLock";
            this.buttonNoHostLock.Size = new System.Drawing.Size(83, 26);
            this.buttonNoHostLock.TabIndex = 15;
            this.buttonNoHostLock.Text = "NoHost-Lock";
            this.buttonNoHostLock.UseVisualStyleBackColor = true;
            this.buttonNoHostLock.Click += new System.EventHandler(this.buttonNoHostLock_Click);
            // 
            // buttonNoLAN_Lock
            // 
            this.buttonNoLAN_Lock.Location = new System.Drawing.Point(6, 19);
            this.buttonNoLAN_Lock.Name = "buttonNoLAN_Lock";
            this.buttonNoLAN_Lock.Size = new System.Drawing.Size(83, 26);
            this.buttonNoLAN_Lock.TabIndex = 14;
            this.buttonNoLAN_Lock.Text = "NoLAN-Lock";
            this.buttonNoLAN_Lock.UseVisualStyleBackColor = true;
            this.buttonNoLAN_Lock.Click += new System.EventHandler(this.buttonNoLAN_Lock_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(394, 297);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(83, 43);
            this.button3.TabIndex = 4;
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(269, 297);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(83, 43);
            this.button2.TabIndex = 3;
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(144, 297);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(83, 43);
            this.button1.TabIndex = 2;
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.Tray);
            this.groupBox3.Controls.Add(this.textBoxInsertedFoil);
            this.groupBox3.Controls.Add(this.progressBarTray);
            this.groupBox3.Location = new System.Drawing.Point(6, 346);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(301, 90);
            this.groupBox3.TabIndex = 14;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Tray";
            // 
            // Tray
            // 
            this.Tray.Image = ((System.Drawing.Image)(resources.GetObject("Tray.Image")));
            this.Tray.Location = new System.Drawing.Point(12, 19);
            this.Tray.Name = "Tray";
            this.Tray.Size = new System.Drawing.Size(109, 59);
            this.Tray.TabIndex = 5;
            this.Tray.TabStop = false;
            // 
            // textBoxInsertedFoil
            // 
            this.textBoxInsertedFoil.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxInsertedFoil.Location = new System.Drawing.Point(138, 32);
            this.textBoxInsertedFoil.Name = "textBoxInsertedFoil";
            this.textBoxInsertedFoil.ReadOnly = true;
            this.textBoxInsertedFoil.Size = new System.Drawing.Size(154, 13);
            this.textBoxInsertedFoil.TabIndex = 13;
            this.textBoxInsertedFoil.Text = "Es ist keine Folie eingelegt";
            // 
            // progressBarTray
            // 
            this.progressBarTray.ForeColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.progressBarTray.Location = new System.Drawing.Point(127, 53);
            this.progressBarTray.MarqueeAnimationSpeed = 1;
            this.progressBarTray.Name = "progressBarTray";
            this.progressBarTray.Size = new System.Drawing.Size(154, 23);
            this.progressBarTray.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBarTray.TabIndex = 12;
            // 
            // Display
            // 
            this.Display.Location = new System.Drawing.Point(8, 19);
            this.Display.Name = "Display";
            this.Display.Size = new System.Drawing.Size(480, 272);
            this.Display.TabIndex = 1;
            this.Display.TabStop = false;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.pictureBox1);
            this.groupBox5.Controls.Add(this.textBox1);
            this.groupBox5.Location = new System.Drawing.Point(6, 346);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(292, 90);
            this.groupBox5.TabIndex = 14;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Tray";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(14, 23);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(109, 59);
            this.pictureBox1.TabIndex = 5;
            this.pictureBox1.TabStop = false;
            // 
            // textBox1
            // 
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(127, 33);
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(154, 13);
            this.textBox1.TabIndex = 13;
            this.textBox1.Text = "Es ist keine Folie eingelegt";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.textBoxPath4);
            this.groupBox2.Controls.Add(this.buttonSelect4);
            this.groupBox2.Controls.Add(this.textBoxPath3);
            this.groupBox2.Controls.Add(this.buttonSelect3);
            this.groupBox2.Controls.Add(this.textBoxPath2);
            this.groupBox2.Controls.Add(this.buttonSelect2);
            this.groupBox2.Controls.Add(this.textBoxPath1);
            this.groupBox2.Controls.Add(this.buttonSelect1);
            this.groupBox2.Controls.Add(this.buttonFoile4);
            this.groupBox2.Controls.Add(this.buttonFoile3);
            this.groupBox2.Controls.Add(this.buttonFoile2);
            this.groupBox2.Controls.Add(this.buttonFoile1);
            this.groupBox2.Location = new System.Drawing.Point(4, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(496, 137);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Folien";
            // 
            // textBoxPath4
            // 
            this.textBoxPath4.Location = new System.Drawing.Point(175, 109);
            this.textBoxPath4.Name = "textBoxPath4";
            this.textBoxPath4.Size = new System.Drawing.Size(281, 20);
            this.textBoxPath4.TabIndex = 11;
            // 
            // buttonSelect4
            // 
            this.buttonSelect4.Location = new System.Drawing.Point(145, 107);
            this.buttonSelect4.Name = "buttonSelect4";
            this.buttonSelect4.Size = new System.Drawing.Size(24, 23);
            this.buttonSelect4.TabIndex = 10;
            this.buttonSelect4.Text = "...";
            this.buttonSelect4.UseVisualStyleBackColor = true;
            this.buttonSelect4.Click += new System.EventHandler(this.buttonSelect4_Click);
            // 
            // textBoxPath3
            // 
            this.textBoxPath3.Location = new System.Drawing.Point(175, 79);
            this.textBoxPath3.Name = "textBoxPath3";
            this.textBoxPath3.Size = new System.Drawing.Size(281, 20);
            this.textBoxPath3.TabIndex = 9;
            // 
            // buttonSelect3
            // 
            this.buttonSelect3.Location = new System.Drawing.Point(145, 77);
            this.buttonSelect3.Name = "buttonSelect3";
            this.buttonSelect3.Size = new System.Drawing.Size(24, 23);
            this.buttonSelect3.TabIndex = 8;
            this.buttonSelect3.Text = "...";
            this.buttonSelect3.UseVisualStyleBackColor = true;
            this.buttonSelect3.Click += new System.EventHandler(this.buttonSelect3_Click);
            // 
            // textBoxPath2
            // 
            this.textBoxPath2.Location = new System.Drawing.Point(175, 50);
            this.textBoxPath2.Name = "textBoxPath2";
            this.textBoxPath2.Size = new System.Drawing.Size(281, 20);
            this.textBoxPath2.TabIndex = 7;
            // 
            // buttonSelect2
            // 
            this.buttonSelect2.Location = new System.Drawing.Point(145, 48);
            this.buttonSelect2.Name = "buttonSelect2";
            this.buttonSelect2.Size = new System.Drawing.Size(24, 23);
            this.buttonSelect2.TabIndex = 6;
            this.buttonSelect2.Text = "...";
            this.buttonSelect2.UseVisualStyleBackColor = true;
            this.buttonSelect2.Click += new System.EventHandler(this.buttonSelect2_Click);
            // 
            // textBoxPath1
            // 
            this.textBoxPath1.Location = new System.Drawing.Point(175, 22);
            this.textBoxPath1.Name = "textBoxPath1";
            this.textBoxPath1.Size = new System.Drawing.Size(281, 20);
            this.textBoxPath1.TabIndex = 5;
            // 
            // buttonSelect1
            // 
            this.buttonSelect1.Location = new System.Drawing.Point(145, 20);
            this.buttonSelect1.Name = "buttonSelect1";
            this.buttonSelect1.Size = new System.Drawing.Size(24, 23);
            this.buttonSelect1.TabIndex = 4;
            this.buttonSelect1.Text = "...";
            this.buttonSelect1.UseVisualStyleBackColor = true;
            this.buttonSelect1.Click += new System.EventHandler(this.buttonSelect1_Click);
            // 
            // buttonFoile4
            // 
            this.buttonFoile4.Enabled = false;
            this.buttonFoile4.Location = new System.Drawing.Point(25, 106);
            this.buttonFoile4.Name = "buttonFoile4";
            this.buttonFoile4.Size = new System.Drawing.Size(102, 23);
            this.buttonFoile4.TabIndex = 3;
            this.buttonFoile4.Text = "Serienfolie";
            this.buttonFoile4.UseVisualStyleBackColor = true;
            this.buttonFoile4.Click += new System.EventHandler(this.buttonFoile4_Click);
            // 
            // buttonFoile3
            // 
            this.buttonFoile3.Enabled = false;
            this.buttonFoile3.Location = new System.Drawing.Point(25, 77);
            this.buttonFoile3.Name = "buttonFoile3";
            this.buttonFoile3.Size = new System.Drawing.Size(102, 23);
            this.buttonFoile3.TabIndex = 2;
            this.buttonFoile3.Text = "Folie 3 einlegen";
            this.buttonFoile3.UseVisualStyleBackColor = true;
            this.buttonFoile3.Click += new System.EventHandler(this.buttonFoile3_Click);
            // 
            // buttonFoile2
            // 
            this.buttonFoile2.Enabled = false;
            this.buttonFoile2.Location = new System.Drawing.Point(25, 48);
            this.buttonFoile2.Name = "buttonFoile2";
            this.buttonFoile2.Size = new System.Drawing.Size(102, 23);
            this.buttonFoile2.TabIndex = 1;
            this.buttonFoile2.Text = "Folie 2 einlegen";
            this.buttonFoile2.UseVisualStyleBackColor = true;
            this.buttonFoile2.Click += new System.EventHandler(this.buttonFoile2_Click);
            // 
            // buttonFoile1
            // 
            this.buttonFoile1.Enabled = false;
            this.buttonFoile1.Location = new System.Drawing.Point(25, 19);
            this.buttonFoile1.Name = "buttonFoile1";
            this.buttonFoile1.Size = new System.Drawing.Size(102, 23);
            this.buttonFoile1.TabIndex = 0;
            this.buttonFoile1.Text = "Folie 1 einlegen";
            this.buttonFoile1.UseVisualStyleBackColor = true;
            this.buttonFoile1.Click += new System.EventHandler(this.buttonFoile1_Click);
            // 
            // timerScan
            // 
            this.timerScan.Interval = 2000;
            this.timerScan.Tick += new System.EventHandler(this.timerScan_Tick);
            // 
            // timerProgressBar
            // 
            this.timerProgressBar.Enabled = true;
            this.timerProgressBar.Interval = 10;
            this.timerProgressBar.Tick += new System.EventHandler(this.timerProgressBar_Tick);
            // 
            // timerInit
            // 
            this.timerInit.Enabled = true;
            this.timerInit.Interval = 3000;
            this.timerInit.Tick += new System.EventHandler(this.timerInit_Tick);
            // 
            // DentalScanner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(505, 603);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "DentalScanner";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "ScannerSimulator";
            this.groupBox1.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Tray)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Display)).EndInit();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        public class ScannerInfoDemo : IScannerInfo
        {
            public System.Version FpgaVersion
            {
                get { return new Version(1, 2, 3, 4); }
            }

            public Version MainFirmware
            {
                get { return new Version(1, 2, 3, 4); }
            }

            public string HardwareInfo
            {
                get { return "0815"; }
            }

            static int _ScanCounter;

            public int ScanCounter
            {
                get { return _ScanCounter; }
            }

            public string SerialNumber
            {
                get { return "0815"; }
            }

            public override string ToString()
            {
                return "FpgaVersion: " + FpgaVersion.ToString() +
                    " MainFirmware: " + MainFirmware.ToString() +
                    " HardwareInfo: " + HardwareInfo + 
                    " ScanCounter: " + ScanCounter.ToString() +
                    " SerialNumber: " + SerialNumber.ToString();
            }
        }

    }

}
