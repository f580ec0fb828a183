/*
 * Holds the fixed names the configuration tool shares, plus the one folder computed at run time
 * for its settings. ConfigurationPath stays null until InitializeValues sets it, so that call has
 * to come first.
 */
using System;
using System.IO;

namespace ZalnoLor
{
    /// <summary>
    /// Names and paths shared by the configuration tool; InitializeValues must run before the
    /// configuration path is read.
    /// </summary>
    public static class ConfToolGlobals
    {
        public const string ConfigurationFile = "AnalyticsSettings.xml";
        public const string EncryptionKey = "ZalnoLor.AnalyticsSettings";
        public const string ServiceName = "ZalnoLorAnalyticsService";
        public const string RegistryKeyPlugin = @"SOFTWARE\ZalnoLor\Analytics";
        public const string ProductCode = "ZalnoLorAnalytics";
        public const string ProductMaintenanceKey = "InstallationDate";
        public const string SLCKey = "SoftwareLicenseCode";
        public const string CLKKey = "ConnectionLicenseKey";

        public static string ConfigurationPath { get; private set; }

        public static void InitializeValues()
        {
            // The path is the machine-wide application data folder plus two fixed sub-folders; it
            // names a folder, not the settings file.
            ConfigurationPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZalnoLor", "Configuration");
        }
    }
}
