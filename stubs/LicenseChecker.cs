// Stand-in for the analytics licence checker. It refuses every licence code, so every
// installation is a trial of GetTrialDuration() days from the installation date kept in the
// registry.
using System;
using System.Globalization;
using Microsoft.Win32;

namespace VideoOS.Analytics
{
    public class MilestoneLicenseChecker
    {
        private const string SoftwareLicenseCodeValue = "SoftwareLicenseCode";

        public bool CheckSoftwareLicenseCode(string slc, string productCode)
        {
            return false;
        }

        public int GetInstallationType(string slc, string productCode)
        {
            return 0;
        }

        public int GetTrialDuration()
        {
            return 30;
        }

        public string GetSoftwareLicenseCode(string registryKey)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey);
            object slc = key == null ? null : key.GetValue(SoftwareLicenseCodeValue);
            return slc == null ? "" : slc.ToString();
        }

        /// <summary>
        /// Reads the installation date stored under the key; the first call stores today's date.
        /// </summary>
        public DateTime GetInstallationDate(string registryKey, string valueName)
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(registryKey);
            object stored = key.GetValue(valueName);
            if (stored == null)
            {
                stored = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                key.SetValue(valueName, stored, RegistryValueKind.String);
            }
            return DateTime.Parse(stored.ToString(), CultureInfo.InvariantCulture);
        }
    }
}
