using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace RepairLib
{
    // Tells the user when the web site names a newer version than this one
    public class VersionCheck
    {
        private string VersionUrl;
        private string CurrentVersion;

        public VersionCheck(string versionUrl, string currentVersion, string startupPath)
        {
            VersionUrl = versionUrl;
            CurrentVersion = currentVersion;
        }

        public void CheckForNewVersion()
        {
            // No network, a bad address or an answer that is not a version end the check silently
            try
            {
                if (NetworkInterface.GetIsNetworkAvailable() == false)
                {
                    return;
                }

                string latestText;
                using (WebClient client = new WebClient())
                {
                    latestText = client.DownloadString(VersionUrl).Trim();
                }

                Version latest = new Version(latestText);
                if (latest > new Version(CurrentVersion))
                {
                    MessageBox.Show("A new version " + latest + " is available on the web site.",
                                    Application.ProductName,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
