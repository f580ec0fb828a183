using System.Drawing;
using System.Windows.Forms;
using VideoOS.Common.Utilities.OemResource;

namespace ZalnoLor
{
    /// <summary>
    /// Borderless start window showing the splash image of the installation type; the main
    /// window closes it once it is up.
    /// </summary>
    public class SplashForm : Form
    {
        public SplashForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            Image image = InstallationType.GetSplashImage(new OemResourcePackage());
            if (image != null)
            {
                BackgroundImage = image;
                ClientSize = image.Size;
            }
        }
    }
}
