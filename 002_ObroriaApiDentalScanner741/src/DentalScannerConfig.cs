/*
 * Reads scanner settings from an XML file whose config root holds a settings element of setting
 * entries, each with a key attribute. Load finds and keeps the settings element, the indexer picks
 * a setting by key, and each property parses that element's Value.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Obroria.Common.Config;

namespace Obroria.Api.DentalScanner741
{
    public class DentalScannerConfig : ConfigBase
    {
        #region Member variables

        private XElement _config;

        #endregion Member variables

        #region Constructor(s)

        public DentalScannerConfig(string fileName)
            : base(fileName)
        {
        }
        #endregion Constructor(s)

        #region Properties

        #region Settings

        public ushort AlivePollingTime
        {
            get
            {
                // 150 is kept for a missing setting, a non-number or a value outside the ushort
                // range, because every exception in the try is swallowed; valid numbers are
                // clamped to 50 to 700, so 30 gives 50 and 900 gives 700.
                ushort result = 150;
                try
                {
                    result = ushort.Parse(this["AlivePollingTime"].Value);
                    if (result < 50)
                    {
                        result = 50;
                    }
                    if (result > 700)
                    {
                        result = 700;
                    }
                }
                catch (Exception)
                {
                    // Ignore exception, always return default value
                }
                return result;
            }
        }

        public int FlatFieldCorrectionVersion
        {
            // These properties have no fallback: a missing key makes the indexer return null and
            // reading Value throws, and non-numeric text throws FormatException.
            get { return Int32.Parse(this["FlatFieldCorrectionVersion"].Value); }
        }

        public int ImageTimeout
        {
            // The key in the file is GetImageTimeout, not ImageTimeout.
            get { return Int32.Parse(this["GetImageTimeout"].Value); }
        }

        public int ConnectTimeout
        {
            get { return Int32.Parse(this["ConnectTimeout"].Value); }
        }

        public int SendTimeout
        {
            get { return Int32.Parse(this["SendTimeout"].Value); }
        }

        public int ReceiveTimeout
        {
            get { return Int32.Parse(this["ReceiveTimeout"].Value); }
        }

        #endregion Settings

        #endregion Properties

        #region Protected SettingsBase overrides

        protected override void Load()
        {
            XDocument config = XDocument.Load(FileName);
            this._config = config.Element("config");
            if (this._config != null)
            {
                this._config = this._config.Element("settings");
            }
            if (this._config == null)
            {
                // Thrown when either the config root or its settings child is missing, so a
                // successful Load always leaves _config set.
                throw new System.Xml.XmlException("Invalid config file");
            }
        }

        protected override XElement this[string name]
        {
            get
            {
                if (this._config == null)
                {
                    throw new InvalidOperationException();
                }

                // Keys are compared exactly and case-sensitively; if several settings share a key,
                // the first in document order wins.
                return
                    this._config.Elements("setting")
                        .Select(setting => new { setting, key = setting.Attribute("key") })
                        .Where(a => a.key != null && a.key.Value == name)
                        .Select(a => a.setting)
                        .FirstOrDefault();
            }
        }
        #endregion Protected SettingsBase overrides
    }
}
