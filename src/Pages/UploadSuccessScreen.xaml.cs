/*
 * Shows the result of an upload batch: how many files went up, the names of any that failed, and
 * buttons to go home, open a web page, open a login window or retry. The constructor only stores
 * the batch's settings. The Loaded handler builds the failure list, or hides it and the retry
 * button when nothing failed. Retry uses the stored folder, media type and attributes to choose
 * which UploadUserControl constructor rebuilds the batch. Navigation replaces this control's own
 * Content, not the window's.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DorveDex.DTO;
using DorveDex.Utils;
using System.Diagnostics;
using System.Windows.Threading;
using DorveDex.Managers.DataManager;
using DorveDex.Constants;


namespace DorveDex.Pages
{
    /// <summary>
    /// Lógica de interacción para UploadSuccessScreen.xaml
    /// </summary>
    public partial class UploadSuccessScreen : UserControl
    {

        private List<FileToUpload> unUploadedFiles;
        /// <summary>
        /// NaN marks "no folder", so the home and retry handlers test it with double.IsNaN; a NaN
        /// value never compares equal, even to itself.
        /// </summary>
        private double folderID = double.NaN;
        private string description;
        private List<string> tags;

        private List<MediaAttributeType> MediaAttributes;
        private string MediaTypeId;
        /// <summary>
        /// Used only in the counter text; for example, 3 gives "3 file(s) successfully uploaded".
        /// </summary>
        private int FileUploadCounter;

        public UploadSuccessScreen(List<FileToUpload> unUploadedFiles, double folderID, string description, List<string> tags, String MediaTypeId,List<MediaAttributeType> MediaAttributes,int FileUploadCounter)
        {
            this.InitializeComponent();

            this.unUploadedFiles = unUploadedFiles;
            this.folderID = folderID;
            this.description = description;
            this.tags = tags;

            this.MediaAttributes = MediaAttributes;
            this.MediaTypeId = MediaTypeId;
            this.FileUploadCounter = FileUploadCounter;

        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            this.UploadedFilesCounterText.Text = FileUploadCounter + " file(s) successfully uploaded";
            // Clearing first stops the names from being listed twice if WPF raises Loaded again,
            // for example when the control is re-added to a tree.
            this.CorruptFilesContainer.Children.Clear();

            this.UserNameTextBox.Text = DataManager.Instance.CurrentUser.UserName;

            if (this.unUploadedFiles != null && this.unUploadedFiles.Count > 0)
            {
                for (int i = 0; i < this.unUploadedFiles.Count; i++)
                {
                    this.CorruptFilesContainer.Children.Add(CreateTBByName(this.unUploadedFiles[i].GetFileName()));
                }
            }
            else
            {
                // A null list and an empty list both count as "nothing failed", so the retry
                // button is never shown with no files to send.
                this.UploadFailedListParent.Visibility = System.Windows.Visibility.Collapsed;
                this.TryAgainButton.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        private TextBlock CreateTBByName(String name)
        {
            // Builds one centered line per failed file name, with 4 units of space above it.
            return new TextBlock()
            {
                Text = name,
                FontSize = 16,
                FontFamily = new FontFamily("Arial"),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                Margin = new Thickness(0, 4, 0, 0),
                Foreground = ColorUtils.getColorFromRGB(0, 168, 235)
            };

        }

        private void BackToHomeButton_Click_1(object sender, RoutedEventArgs e)
        {
            // Back on the tab the upload came from: Projects when a folder was set.
            this.Content = new ComposeMediaUserControl(!double.IsNaN(this.folderID), false);
        }

        private void RalmetoAccountButton_Click_1(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(ServerConstants.BASE_RALMETO_URL);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

            // The settings window is shared through DataManager and created on the first click
            // only. Later clicks reuse it and give it a fresh LoginUserControl tied to the window
            // that hosts this control.
            if (DataManager.Instance.SettingsWindows == null)
            {
                DataManager.Instance.SettingsWindows = new MainWindow();
            }
            DataManager.Instance.SettingsWindows.Content = (new LoginUserControl(true, (MainWindow)Window.GetWindow(this)));
            DataManager.Instance.SettingsWindows.Show();
            // Setting WindowState to Normal restores a minimized reused window before Focus is
            // called.
            DataManager.Instance.SettingsWindows.WindowState = WindowState.Normal;
            DataManager.Instance.SettingsWindows.Focus();

        }

        private void TryAgainButton_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Hides the shared settings window, if it is open, before the retry replaces this
            // view.
            if (DataManager.Instance.SettingsWindows != null && DataManager.Instance.SettingsWindows.IsVisible)
            {
                DataManager.Instance.SettingsWindows.Hide();
            }
            if (unUploadedFiles != null && unUploadedFiles.Count > 0)
            {
                // A folder with no attributes and no media type means a folder upload that carries
                // the description and tags.
                if (this.MediaAttributes == null && String.IsNullOrEmpty(this.MediaTypeId) && !double.IsNaN(this.folderID))
                {
                    this.Content = new UploadUserControl(unUploadedFiles, this.folderID, this.description, this.tags);
                }else
                {
                    // A media type with a non-empty attribute list takes the other constructor,
                    // which gets neither folder nor description. If neither case matches, the
                    // click does nothing.
                    if(this.MediaAttributes != null && this.MediaAttributes.Count > 0 && !String.IsNullOrEmpty(this.MediaTypeId))
                        this.Content = new UploadUserControl(unUploadedFiles,this.MediaTypeId,this.MediaAttributes, this.tags);
                }
            }
        }
    }
}
