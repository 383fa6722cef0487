/*
 * Picks the window's first page from a flag kept in isolated storage and guards closing. A visible
 * settings window is hidden instead of exiting. Otherwise the user confirms once, then any running
 * ffmpeg process of the upload page is stopped and the application shuts down. The help command
 * opens the help URL with Process.Start.
 */
using System;

using System.ComponentModel;
using System.Windows;
using System.Diagnostics;
using DorveDex.Utils;
using DorveDex.Constants;
using DorveDex.Managers.DataManager;
using DorveDex.Pages;

namespace DorveDex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set by other code to the upload page in use; it is read only while closing, to stop that
        /// page's ffmpeg process.
        /// </summary>
        public UploadUserControl currentUploadUserControl { get; set; }

        public MainWindow()
        {
            // Reset so the first close of this window asks for confirmation.
            DataManager.Instance.ExitCounter = 0;
            InitializeComponent();
            try
            {
                string ifr = IsolatedStorageUtils.DecryptAndLoadString("ifr", "0");
           
                // Only the exact value "1" opens the compose page; the default "0" or any other
                // value opens registration.
                if (ifr == "1")
                {
                    ComposeMediaUserControl mediaControl = new ComposeMediaUserControl(false,true);
                    this.Content = mediaControl;
                }
                else
                {
                    RegisterUserControl registerControl = new RegisterUserControl();
                    this.Content = registerControl;
                }   


            }
            catch (Exception e)
            {
                // On failure the window keeps whatever content its XAML gave it.
                LoggingUtils.WriteLogToFile("Main window constructor exception: " + e.Message);
            }
        }
    


        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Closing while a settings window is shown only hides that window, clears the
                // shared reference and cancels this close.
                if (DataManager.Instance.SettingsWindows != null && DataManager.Instance.SettingsWindows.IsVisible)
                {
                    DataManager.Instance.SettingsWindows.Hide();
                    DataManager.Instance.SettingsWindows = null;
                    e.Cancel = true;
                }
                else if (DataManager.Instance.ExitCounter == 0)
                {
                    MessageBoxResult result = System.Windows.MessageBox.Show("Do you really want to exit Ralmeto?", "Warning", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == System.Windows.MessageBoxResult.No)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        // Raised before Shutdown so any later Closing skips the question and lets
                        // the close pass.
                        DataManager.Instance.ExitCounter += 1;
                        try
                        {
                            if (currentUploadUserControl != null)
                            {
                                currentUploadUserControl.KillFFmpeg();
                            }
                        }
                        catch (Exception)
                        {
                            //Do nothing in case of exception or if ffmpeg is not running
                        }
                        Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception exc)
            {
                LoggingUtils.WriteLogToFile("Main vindow exit exception: " + exc.Message);
            }
        }

        /// <summary>
        /// Opens the help URL with Process.Start; the call does not wait for it.
        /// </summary>
        private void CommandBinding_Executed_1(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            Process.Start(ServerConstants.RALMETO_HELP_URL);
        }
    }

}
