/*
 * Checks the title's trial text against a value under the plug-in's registry key. With the value
 * removed, the title shows the trial days left; with it set, the trial is shown as expired. The
 * machine's own value is put back afterwards.
 */
using Microsoft.Win32;
using Xunit;
using ZalnoLor;
using ZalnoLor.Configuration.Properties;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void TitleShowsTrialDaysLeftUntilTheTrialHasExpired()
        {
            // This writes under HKLM, so the run needs rights to create and change the key. The
            // current value is kept so it can be restored.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(ConfToolGlobals.RegistryKeyPlugin);
            object installed = key.GetValue(ConfToolGlobals.ProductMaintenanceKey);
            try
            {
                key.DeleteValue(ConfToolGlobals.ProductMaintenanceKey, false);
                // The installation type is refreshed after each registry change, before InstType
                // or the title is read.
                InstallationType.RefreshInstallationType();
                Assert.Equal(0, InstallationType.InstType);
                Assert.Equal(" - [" + string.Format(Resources.TrialVersionDays, 30) + "]", InstallationType.GetTitleText());

                key.SetValue(ConfToolGlobals.ProductMaintenanceKey, "2000-01-01");
                InstallationType.RefreshInstallationType();
                Assert.Equal(" - [" + Resources.TrialVersionExpired + "]", InstallationType.GetTitleText());
            }
            finally
            {
                // Puts back the saved value, or deletes it if there was none. It then refreshes
                // again so later tests see the machine's real installation type.
                if (installed != null)
                    key.SetValue(ConfToolGlobals.ProductMaintenanceKey, installed);
                else
                    key.DeleteValue(ConfToolGlobals.ProductMaintenanceKey, false);
                InstallationType.RefreshInstallationType();
            }
        }
    }
}
