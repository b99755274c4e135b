using System;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Windows.Forms;
using DentalScannerWrapper.Config;

namespace DentalScannerWrapper.Resources
{
    /// <summary>
    /// Service settings of the scanner, shown modally once the host authorized the service user:
    /// network address (or DHCP), port and scanner name, and the requests to initialise the
    /// scanner (screens, language and plugin version) and to update its firmware.
    /// </summary>
    public class ServiceDialog : Form
    {
        /// <summary>
        /// How the scanner's network settings are administered: not yet (None), by taking the
        /// address entered here (GetScannerIp), or by DHCP.
        /// </summary>
        public enum adminType
        {
            None,
            GetScannerIp,
            DHCP
        }

        private readonly TextBox textIp = new TextBox();
        private readonly TextBox textSubnet = new TextBox();
        private readonly TextBox textGateway = new TextBox();
        private readonly TextBox textPort = new TextBox();
        private readonly TextBox textName = new TextBox();
        private readonly CheckBox checkDhcp = new CheckBox();
        private readonly CheckBox checkInitScanner = new CheckBox();
        private readonly CheckBox checkFirmware = new CheckBox();
        private volatile bool _initScanner;
        private volatile bool _firmwareUpdate;

        public ServiceDialog(ref Persistence persistence)
        {
            Text = persistence.ScannerName + " - Service";
            ClientSize = new Size(340, 290);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            int y = 10;
            AddField("IP address", textIp, persistence.IP_Address, ref y);
            AddField("Subnet mask", textSubnet, persistence.SubnetMask, ref y);
            AddField("Gateway", textGateway, persistence.IP_Gateway, ref y);
            AddField("Port", textPort, persistence.Port, ref y);
            AddField(StringResource.NAME, textName, persistence.ScannerName, ref y);
            AddCheck("DHCP", checkDhcp, ref y);
            AddCheck("Initialise scanner (screens, " + StringResource.LANGUAGE + ")", checkInitScanner, ref y);
            AddCheck(StringResource.SERVICE_FW_UPDATE_DLG, checkFirmware, ref y);

            AdminType = persistence.AdminType == adminType.DHCP.ToString() ? adminType.DHCP : adminType.None;
            checkDhcp.Checked = AdminType == adminType.DHCP;
            checkDhcp.CheckedChanged += (sender, e) => AdminType = checkDhcp.Checked ? adminType.DHCP : adminType.None;
            checkInitScanner.CheckedChanged += (sender, e) => _initScanner = checkInitScanner.Checked;
            checkFirmware.CheckedChanged += (sender, e) => _firmwareUpdate = checkFirmware.Checked;

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.SetBounds(150, y + 8, 85, 28);
            cancel.SetBounds(245, y + 8, 85, 28);
            Controls.AddRange(new Control[] { ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public adminType AdminType { get; set; }

        /// <summary> Set by the user; the controller clears it once the scanner is initialised. </summary>
        public bool InitScanner
        {
            get { return _initScanner; }
            set
            {
                _initScanner = value;
                DialogThread.Run(this, () => checkInitScanner.Checked = value);
            }
        }

        public bool FirmwareUpdate
        {
            get { return _firmwareUpdate; }
        }

        /// <summary>
        /// Takes the entered settings into persistence and writes them. Returns false, and
        /// changes nothing, when an address or the port is not valid.
        /// </summary>
        public bool GetResult(ref Persistence persistence)
        {
            IPAddress address;
            int port;
            if (!IPAddress.TryParse(textIp.Text, out address) || !IPAddress.TryParse(textSubnet.Text, out address)
                || !IPAddress.TryParse(textGateway.Text, out address)
                || !int.TryParse(textPort.Text, NumberStyles.None, CultureInfo.InvariantCulture, out port) || port > 65535)
            {
                return false;
            }
            persistence.IP_Address = textIp.Text;
            persistence.SubnetMask = textSubnet.Text;
            persistence.IP_Gateway = textGateway.Text;
            persistence.Port = textPort.Text;
            persistence.ScannerName = textName.Text;
            persistence.AdminType = AdminType.ToString();
            persistence.Write(true);
            return true;
        }

        private void AddField(string label, TextBox box, string value, ref int y)
        {
            var text = new Label { Text = label };
            text.SetBounds(10, y + 3, 110, 20);
            box.SetBounds(130, y, 200, 22);
            box.Text = value;
            Controls.AddRange(new Control[] { text, box });
            y += 30;
        }

        private void AddCheck(string label, CheckBox box, ref int y)
        {
            box.Text = label;
            box.SetBounds(10, y, 320, 22);
            Controls.Add(box);
            y += 26;
        }
    }
}
