// Stand-in for NetSparkleUpdater.UI.WinForms (not served here): reports update-check results in
// WinForms message boxes.
using System.Drawing;
using System.Windows.Forms;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.UI.WinForms
{
    public class UIFactory : IUIFactory
    {
        private const string caption = "Software Update";

        /// <summary>
        /// Message boxes show no application icon, so the icon is not kept.
        /// </summary>
        public UIFactory(Icon applicationIcon)
        {
        }

        public void ShowUpdateAvailable(string currentVersion, string newVersion)
        {
            MessageBox.Show($"Version {newVersion} is available. You have version {currentVersion}.", caption);
        }

        public void ShowVersionIsUpToDate()
        {
            MessageBox.Show("You have the latest version.", caption);
        }

        public void ShowCannotDownloadAppcast(string appcastUrl)
        {
            MessageBox.Show($"Could not check for updates: the update information at {appcastUrl} could not be read.", caption,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
