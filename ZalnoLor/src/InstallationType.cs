/*
 * Caches the product's installation type and installation date, read through a
 * MilestoneLicenseChecker from the plug-in registry key, and derives the splash image and a
 * title-bar suffix from them. _instType doubles as a load flag: -1 means not yet loaded,
 * LoadInstallationType fills it and _instDate lazily, and RefreshInstallationType clears it to
 * force a reread. License codes are stored as strings under HKEY_LOCAL_MACHINE, and storing a
 * software license code refreshes the cache so later calls see the new type. Registry errors are
 * shown in a message box instead of being thrown.
 */
using System;
using System.Windows.Forms;

using ZalnoLor.Configuration.Properties;

using VideoOS.Analytics;
using VideoOS.Common.Utilities.OemResource;

using Microsoft.Win32;
using System.Drawing;


namespace ZalnoLor
{
    public class InstallationType
    {
        /// <summary>
        /// Holds -1 until loaded; the switch statements below treat 0 as trial, 1 as demo and 2 as
        /// the full version.
        /// </summary>
        private static int                        _instType = -1;
        private static MilestoneLicenseChecker    _lic      = new MilestoneLicenseChecker();
        /// <summary>
        /// Set only in LoadInstallationType; GetRemainingDays counts elapsed days from it.
        /// </summary>
        private static DateTime                   _instDate;

        public static  int AllowedConnectionsTrial
        {
            get { return 1; }
        }

        public static int AllowedConnectionsDemo
        {
            get { return 1; }
        }

        /// <summary>
        /// Returns -1 when no load has happened yet, because this getter does not call
        /// LoadInstallationType.
        /// </summary>
        public static int InstType
        {
            get { return _instType; }
        }

        private static void LoadInstallationType()
        {
            if (_instType == -1)
            {
                // A new checker replaces the one created by the field initializer before the code
                // is read.
                _lic               = new MilestoneLicenseChecker();
                string slc = _lic.GetSoftwareLicenseCode(ConfToolGlobals.RegistryKeyPlugin);
                _instType          = _lic.GetInstallationType(slc, ConfToolGlobals.ProductCode);
                _instDate          = _lic.GetInstallationDate(ConfToolGlobals.RegistryKeyPlugin, ConfToolGlobals.ProductMaintenanceKey);
            }
        }

        public static string GetSoftwareLicenseCode()
        {
            return _lic.GetSoftwareLicenseCode(ConfToolGlobals.RegistryKeyPlugin);
        }

        public static void RefreshInstallationType()
        {
            _instType = -1;
            LoadInstallationType();
        }

        public static void SetSoftwareLicenseCode(string slc)
        {
            try
            {
                // CreateSubKey opens the key for writing and creates it when missing; writing
                // under LocalMachine can fail without sufficient rights, which the catch turns
                // into a message box.
                RegistryKey key = Registry.LocalMachine.CreateSubKey(ConfToolGlobals.RegistryKeyPlugin);
                if (key != null)
                {
                    key.SetValue(ConfToolGlobals.SLCKey, slc, RegistryValueKind.String);
                    // Rereads the installation type so the cached value matches the code just
                    // stored.
                    RefreshInstallationType();
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        public static int GetInstallationType(string slc)
        {
            return _lic.GetInstallationType(slc, ConfToolGlobals.ProductCode);
        }

        public static void SetConnectionLicenseKey(string clk)
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.CreateSubKey(ConfToolGlobals.RegistryKeyPlugin);
                if (key != null)
                {
                    key.SetValue(ConfToolGlobals.CLKKey, clk, RegistryValueKind.String);
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        public static string GetConnectionLicenseKey()
        {
            object clk = null;
            try
            {
                // An empty string is returned both when the value is absent and when reading
                // fails.
                RegistryKey key = Registry.LocalMachine.CreateSubKey(ConfToolGlobals.RegistryKeyPlugin);
                if (key != null)
                {
                    clk = key.GetValue(ConfToolGlobals.CLKKey);
                    if (clk != null)
                        return clk.ToString();
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
            return "";
        }

        public static bool CheckSoftwareLicenseCode(string slc)
        {
            return _lic.CheckSoftwareLicenseCode(slc, ConfToolGlobals.ProductCode);
        }

        public static Image GetSplashImage(OemResourcePackage oem)
        {
            Image img = null;
            LoadInstallationType();
            // Any type other than 0, 1 or 2 leaves img null.
            switch(_instType)
            {
                case 0:
                    img = ((OemResourceItemImage)oem.GetResourceItem("SplashScreenImageTrial")).ResourceValue;
                    break;
                case 1:
                    img = ((OemResourceItemImage)oem.GetResourceItem("SplashScreenImageDemo")).ResourceValue;
                    break;
                case 2:
                    img = ((OemResourceItemImage)oem.GetResourceItem("SplashScreenImage")).ResourceValue;
                    break;
            }
            return img;
        }

        public static int GetRemainingDays()
        {
            // Trial length minus whole days since installation: a 30-day trial installed 10 days
            // ago gives 20, and one installed 35 days ago gives -5. It relies on _instDate having
            // been loaded first.
            int rtv = _lic.GetTrialDuration() - (DateTime.Now - _instDate).Days;
            return rtv;
        }

        public static int TrialPeriodHasExpired()
        {
            int days = GetRemainingDays();
            // Remaining days pass through only when they lie in 1..trial duration, so an expired
            // trial (-5) or exactly zero days gives 0.
            if (days <= _lic.GetTrialDuration() && days > 0)
            {
                return days;
            }
            return 0;
        }

        public static string GetTitleText()
        {
            string txt = "";

            LoadInstallationType();
            // Only trial and demo get a bracketed suffix; any other type leaves the title text
            // empty.
            switch(_instType)
            {
                case 0:
                    int days = TrialPeriodHasExpired();
                    // A positive result means days are left, shown through TrialVersionDays; zero
                    // selects the expired text.
                    if (days > 0)
                    {
                        txt = " - [" + string.Format(Resources.TrialVersionDays, GetRemainingDays()) + "]";
                    }
                    else
                    {
                        txt = " - [" + string.Format(Resources.TrialVersionExpired) + "]";
                    }
                    break;
                case 1:
                    txt = " - [" + Resources.DemoVersion + "]";
                    break;
            }

            return txt;
        }
    }
}
