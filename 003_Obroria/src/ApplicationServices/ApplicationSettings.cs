/*
 * Reads and writes string settings by key through a template pattern: the public GetValue and
 * SetValue overloads check their arguments, then hand off to the abstract GetValueCore and
 * SetValueCore, which a subclass binds to a store. The registry subclass keeps values under the
 * current user's Software key, in a subkey named by CompanyName with one named by ApplicationName
 * below it, so both names decide where values live. When those names are not set, they fall back
 * to the entry assembly's product and company attributes.
 */
using System;
using System.Reflection;

namespace Obroria.ApplicationServices
{
    public abstract class ApplicationSettings
    {
        string _applicationName;
        string _companyName;

        /// <summary>
        /// A missing value comes back as an empty string rather than null.
        /// </summary>
        public string GetValue(string key)
        {
            return this.GetValue(key, "");
        }

        public string GetValue(string key, string defaultValue)
        {
            if (key == null) throw new ArgumentNullException("key");
            if (key == "") throw new ArgumentException("key");

            // A null from the store means the key is absent, so the default is returned instead.
            // An empty stored string is still returned as is.
            return GetValueCore(key) ?? defaultValue;
        }

        public void SetValue(string key, string value)
        {
            if (key == null) throw new ArgumentNullException("key");
            if (key == "") throw new ArgumentException("key");
            if (value == null) throw new ArgumentNullException("value");

            this.SetValueCore(key, value);
        }

        public string ApplicationName
        {
            // The fallback is read again on every get while no name has been set; assigning null
            // brings the fallback back.
            get { return _applicationName ?? new Reflection.AssemblyInfo(Assembly.GetEntryAssembly()).Product; }
            set { _applicationName = value; }
        }

        public string CompanyName
        {
            get { return _companyName ?? new Reflection.AssemblyInfo(Assembly.GetEntryAssembly()).Company; }
            set { _companyName = value; }
        }

        protected abstract string GetValueCore(string key);

        protected abstract void SetValueCore(string key, string value);
    }

    public class RegistryApplicationSettings : ApplicationSettings
    {
        const string SoftwareKey = "Software";

        /// <summary>
        /// Opens everything read-only and returns null when the company key, the application key or
        /// the value is missing. Value names are matched with exact, case-sensitive string
        /// equality, and a stored value that is not a string makes the cast throw
        /// InvalidCastException.
        /// </summary>
        protected override string GetValueCore(string key)
        {
            // Registry.CurrentUser doesn't need to disposed
            Microsoft.Win32.RegistryKey softwareKey =
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SoftwareKey, false);

            if (softwareKey == null)
                throw new InvalidOperationException("Registry SoftwareKey not found.");

            using (softwareKey)
            {
                using (Microsoft.Win32.RegistryKey cmpKey = softwareKey.OpenSubKey(this.CompanyName, false))
                {
                    if (cmpKey != null)
                    {
                        using (Microsoft.Win32.RegistryKey appKey = cmpKey.OpenSubKey(this.ApplicationName, false))
                        {
                            if (appKey != null)
                            {
                                foreach (string valueName in appKey.GetValueNames())
                                {
                                    if (valueName == key)
                                        return (string)appKey.GetValue(valueName);
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Opens Software writable and uses CreateSubKey, which opens or creates the company and
        /// application keys, so the first write builds the path. The value is stored as a registry
        /// string.
        /// </summary>
        protected override void SetValueCore(string key, string value)
        {
            Microsoft.Win32.RegistryKey softwareKey =
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(SoftwareKey, true);

            if (softwareKey == null)
                throw new InvalidOperationException("Registry SoftwareKey not found.");

            using (softwareKey)
            {
                using (Microsoft.Win32.RegistryKey cmpKey = softwareKey.CreateSubKey(this.CompanyName))
                {
                    if (cmpKey != null)
                    {
                        using (Microsoft.Win32.RegistryKey appKey = cmpKey.CreateSubKey(this.ApplicationName))
                        {
                            if (appKey != null)
                                appKey.SetValue(key, value);
                        }
                    }
                }
            }
        }
    }
}
