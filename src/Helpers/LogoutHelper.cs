/*
 * Logs out by resetting the saved settings, which drops the stored session, then deleting all
 * DataManager data.
 */
using DorveDex.Managers.DataManager;
using DorveDex.Utils;

namespace DorveDex.Helpers
{
    class LogoutHelper
    {
        public static void PerformLogout()
        {
            IsolatedStorageUtils.ClearIsolatedStorage();
            DataManager.DeleteAllData();
        }
    }
}
