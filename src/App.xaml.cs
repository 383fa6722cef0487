/*
 * Lets only one process run past startup by means of a named system mutex, and a second instance
 * logs and shuts down. The first instance restores any stored user into the shared DataManager and
 * points the ServerConstants addresses at that user's server. It then offers the download page
 * when the update check reports a new version.
 */
using DorveDex.Utils;
using DorveDex.Constants;
using DorveDex.Managers.DataManager;
using DorveDex.Managers.NetworkManager;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace DorveDex
{
    public partial class App : Application
    {
        /// <summary>
        /// The first process owns this at creation, so its zero-wait WaitOne succeeds, while a
        /// later process finds the name taken and fails at once.
        /// </summary>
        private static Mutex singleton = new Mutex(true, "Ralmeto RTVE Lite");
        public App()
        {
            LoggingUtils.WriteLogToFile("Ralmeto started.");
            if(!singleton.WaitOne(TimeSpan.Zero, true))
            {
                LoggingUtils.WriteLogToFile("Shutting down the second app instance.");
                Application.Current.Shutdown();
            }
            else
            {
                try
                {
                    // A remembered session is restored, pointing the requests at the address it was made with.
                    DataManager.Instance.CurrentUser = IsolatedStorageUtils.GetUserObject();
                    if (DataManager.Instance.CurrentUser != null)
                    {
                        ServerConstants.BASE_HTTP_USER_URL = DataManager.Instance.CurrentUser.RalmetoUrl;
                        ServerConstants.BASE_RALMETO_URL = ServerConstants.BASE_HTTP_PREFIX + ServerConstants.BASE_HTTP_USER_URL;
                        DataManager.Instance.ShouldReloadPermission = true;
                    }
                }
                catch (Exception e)
                {
                    LoggingUtils.WriteLogToFile("Restoring the stored session failed: " + e.Message);
                }
                if (ServerManager.CheckForBratebexUpdates() && MessageBox.Show("A new version of Ralmeto is available. Do you want to download it?", "Update", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Process.Start(ServerConstants.UPDATE_DOWNLOAD_URL);
                }
            }
        }
    }
}
