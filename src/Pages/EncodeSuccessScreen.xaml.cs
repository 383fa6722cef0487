/*
 * Shows the result of an encoding run: how many files were encoded, the names of files that
 * failed, and buttons to go home, open the output folder, open a settings window or retry. The
 * constructor only stores the failed list, the count and the output folder, and the Loaded handler
 * builds the view from them. Retry hands the same failed list and folder to the upload screen, or
 * goes home when nothing failed. The settings window lives on DataManager.Instance, so later
 * clicks reuse the same window.
 */
using Newtonsoft.Json;
using DorveDex.DTO;
using DorveDex.Utils;
using DorveDex.Managers.DataManager;
using DorveDex.Managers.NetworkManager;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DorveDex.Pages
{
    /// <summary>
    /// Interaction logic for EncodeSuccessScreen.xaml
    /// </summary>
    public partial class EncodeSuccessScreen : UserControl
    {
        /// <summary>
        /// Files that failed; null and an empty list both count as no failures, which hides the
        /// failed list and the retry button.
        /// </summary>
        List<FileToUpload> unUploadedFiles;
        /// <summary>
        /// Only displayed, never recounted from the lists; a value of 3 shows "3 file(s)
        /// successfully encoded".
        /// </summary>
        int FileUploadCounter;
        string outputDirectory;

        public EncodeSuccessScreen(List<FileToUpload> unUploadedFiles,String outDir, int FileUploadCounter)
        {
            InitializeComponent();
            this.unUploadedFiles = unUploadedFiles;
            this.FileUploadCounter = FileUploadCounter;
            outputDirectory = outDir;
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event, so the text and the failed names are rebuilt.
            UploadedFilesCounterText.Text = FileUploadCounter + " file(s) successfully encoded";
            CorruptFilesContainer.Children.Clear();

            // If sht went rly wrong show that
            if(unUploadedFiles != null && unUploadedFiles.Count > 0)
            {
                for(int i = 0;i < unUploadedFiles.Count;i++)
                {
                    // One centred blue TextBlock per failed file, in list order; a name that
                    // appears twice is shown twice.
                    CorruptFilesContainer.Children.Add(CreateTBByName(unUploadedFiles[i].GetFileName()));
                }
            }
            else // ELSE remove it and try again button
            {
                UploadFailedListParent.Visibility = Visibility.Hidden;
                TryAgainButton.Visibility = Visibility.Hidden;
            }
        }

        private TextBlock CreateTBByName(String name)
        {
            return new TextBlock()
            {
                Text = name,
                FontSize = 16,
                FontFamily = new FontFamily("Arial"),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 4, 0, 0),
                Foreground = ColorUtils.getColorFromRGB(0, 168, 235)
            };
        }

        private void BackToHomeButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Setting this control's own Content nests the new view inside this control rather
            // than replacing the window's content.
            this.Content = new ComposeMediaUserControl(false, true);
        }

        private void ShowInFolderButton_Click_1(object sender, RoutedEventArgs e)
        {
            // launch folder where it is saved to
            System.Diagnostics.Process.Start(outputDirectory);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // The shared settings window is created once and reused afterward; it gets a
            // settings-mode login view plus this control's host window, which that view switches
            // after a save.
            if(DataManager.Instance.SettingsWindows == null)
            {
                DataManager.Instance.SettingsWindows = new MainWindow();
            }
            DataManager.Instance.SettingsWindows.Content = new LoginUserControl(true, (MainWindow)Window.GetWindow(this));
            DataManager.Instance.SettingsWindows.Show();
            // Restoring the state and focusing brings a minimized or hidden settings window back
            // to the front.
            DataManager.Instance.SettingsWindows.WindowState =System.Windows.WindowState.Normal;
            DataManager.Instance.SettingsWindows.Focus();
        }

        private void TryAgainButton_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if(DataManager.Instance.SettingsWindows !=null && DataManager.Instance.SettingsWindows.IsVisible)
            {
                // The settings window is hidden, not closed, so the shared instance can be shown
                // again later.
                DataManager.Instance.SettingsWindows.Hide();
            }
            if (this.unUploadedFiles != null && this.unUploadedFiles.Count > 0)
            {
                // back to upload screen
                this.Content = new UploadUserControl(unUploadedFiles, this.outputDirectory);
            }
            else
            {
                this.Content = new ComposeMediaUserControl(false, true);
            }
            
        }
    }
}
