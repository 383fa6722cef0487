using DorveDex.Utils;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace DorveDex
{
    public partial class App : Application
    {
        /// <summary>
        /// The named mutex is seen across processes, so a second copy finds it already owned.
        /// </summary>
        private static Mutex singleton = new Mutex(true, "Ralmeto RTVE Lite");
        public App()
        {
            Utils.LoggingUtils.WriteLogToFile("Ralmeto started.");
            // A zero timeout returns at once rather than waiting on the first copy.
            if(!singleton.WaitOne(TimeSpan.Zero, true))
            {
                Utils.LoggingUtils.WriteLogToFile("Shutting down the second app instance.");
                Application.Current.Shutdown();
            }
        }
    }
}
