using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using log4net;

namespace DentalScannerWrapper.Config
{
    /// <summary>
    /// The plugin's settings, kept in the central plugin directory: in "&lt;host name&gt;.xml" when
    /// that file exists, otherwise in "ScanDialog.xml". Each property is one element of the file;
    /// a missing element keeps its default.
    /// </summary>
    public class Persistence
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(Persistence));

        private const string RootName = "ScanDialog";

        /// <summary>
        /// Network and administration settings: only an authorized write (Write(true)) changes
        /// them in the file.
        /// </summary>
        private static readonly string[] AdminSettings = { "IP_Address", "SubnetMask", "IP_Gateway", "Port", "AdminType", "MacAddress" };

        public Persistence()
        {
            IP_Address = "192.168.15.245";
            SubnetMask = "255.255.255.0";
            IP_Gateway = "192.168.15.245";
            Port = "6668";
            MacAddress = "";
            ScannerName = "XIOS Scan";
            AdminType = "None";
            Filter = "A";
            FoilSize = "1";
            CurrentFoilSize = "1";
            FirmwareVersion = "";
            ScanBackupPath = "ScanBackup" + Path.DirectorySeparatorChar;
            AliveTime = 1000;
            MaxBackupFiles = 100;
            Buzzer = true;
            HighResolution = true;
            HeadPatient = true;
            HeadOrgPractice = true;
            HeadOrgDoc = true;
            InfoPatientName = true;
            InfoPatientDateOfBirth = true;
            InfoPatientID = true;
        }

        public string IP_Address { get; set; }
        public string SubnetMask { get; set; }
        public string IP_Gateway { get; set; }
        public string Port { get; set; }
        public string MacAddress { get; set; }
        public string ScannerName { get; set; }
        /// <summary> Name of a ServiceDialog.adminType member. </summary>
        public string AdminType { get; set; }
        /// <summary> "Neutral", "Duae" (filter B) or anything else for filter A. </summary>
        public string Filter { get; set; }
        /// <summary> Plate size "0" to "3" that a scan starts with. </summary>
        public string FoilSize { get; set; }
        /// <summary> Plate size "0" to "3" of the scan in progress. </summary>
        public string CurrentFoilSize { get; set; }
        public string FirmwareVersion { get; set; }
        /// <summary>
        /// Folder of the scan backups, ending with a separator; a relative one lies in the central
        /// plugin directory.
        /// </summary>
        public string ScanBackupPath { get; set; }
        /// <summary> Alive polling time of the device in milliseconds. </summary>
        public ushort AliveTime { get; set; }
        public int MaxBackupFiles { get; set; }

        public bool Authorized { get; set; }
        public bool AutoStartScan { get; set; }
        public bool Buzzer { get; set; }
        public bool DemoMode { get; set; }
        public bool HighResolution { get; set; }
        public bool NewServerInstallation { get; set; }

        public bool HeadPatient { get; set; }
        public bool HeadID { get; set; }
        public bool HeadOrgPractice { get; set; }
        public bool HeadOrgDoc { get; set; }
        public bool HeadOrgPC { get; set; }

        public bool InfoPatientName { get; set; }
        public bool InfoPatientDateOfBirth { get; set; }
        public bool InfoPatientID { get; set; }
        public bool InfoOrganisationPractice { get; set; }
        public bool InfoOrganisationDoc { get; set; }
        public bool InfoOrganisationPC { get; set; }

        /// <summary>
        /// The settings file in use: the host's own file if it exists, else ScanDialog.xml.
        /// </summary>
        public static string FileName
        {
            get
            {
                string hostFile = CDentalScannerController.CentralPluginDirectory + Dns.GetHostName() + ".xml";
                if (File.Exists(hostFile))
                {
                    return hostFile;
                }
                return CDentalScannerController.CentralPluginDirectory + "ScanDialog.xml";
            }
        }

        /// <summary>
        /// Reads the settings file. With restore (start after an unexpected end) the values of
        /// the last run are also reset: the current plate size to the stored one, and the
        /// authorization to none.
        /// </summary>
        public void Read(bool restore)
        {
            string fileName = FileName;
            if (File.Exists(fileName))
            {
                XElement root = XDocument.Load(fileName).Root;
                foreach (PropertyInfo property in Settings())
                {
                    XElement element = root.Element(property.Name);
                    if (element != null)
                    {
                        property.SetValue(this, Convert.ChangeType(element.Value, property.PropertyType, CultureInfo.InvariantCulture));
                    }
                }
            }
            else
            {
                _log.Warn("Settings file " + fileName + " not found, using defaults");
            }
            // A relative backup folder lies in the central plugin directory.
            if (!Path.IsPathRooted(ScanBackupPath))
            {
                ScanBackupPath = CDentalScannerController.CentralPluginDirectory + ScanBackupPath;
            }
            if (restore)
            {
                CurrentFoilSize = FoilSize;
                Authorized = false;
            }
        }

        /// <summary>
        /// Writes the settings file. Without authorized, the network and administration settings
        /// stay as the file holds them.
        /// </summary>
        public void Write(bool authorized)
        {
            string fileName = FileName;
            XElement stored = File.Exists(fileName) ? XDocument.Load(fileName).Root : null;
            var root = new XElement(RootName);
            foreach (PropertyInfo property in Settings())
            {
                XElement element = stored == null ? null : stored.Element(property.Name);
                if (!authorized && element != null && Array.IndexOf(AdminSettings, property.Name) >= 0)
                {
                    root.Add(new XElement(element));
                }
                else
                {
                    root.Add(new XElement(property.Name, Convert.ToString(property.GetValue(this), CultureInfo.InvariantCulture)));
                }
            }
            new XDocument(root).Save(fileName);
        }

        /// <summary>
        /// Records whether the host accepted the service password, and returns it.
        /// </summary>
        public bool SetAuthorized(bool authorized)
        {
            Authorized = authorized;
            return Authorized;
        }

        /// <summary>
        /// The properties kept in the file: all but Authorized, which the host gives per session.
        /// </summary>
        private static PropertyInfo[] Settings()
        {
            return typeof(Persistence).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(property => property.Name != "Authorized").ToArray();
        }
    }
}
