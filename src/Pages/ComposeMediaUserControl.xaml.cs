/*
 * Drives the upload composition screen, which has project, media library and local encode tabs.
 * The tab handlers set the isProject and isLocal flags, swap the tab images and show one grid.
 * UploadClick reads those flags to pick which panels to validate, then replaces this control's
 * Content with an UploadUserControl. On load the two server tabs stay disabled until a permission
 * code enables them, either cached in DataManager or fetched through ServerManager. A separate
 * settings window is created once, kept in DataManager and reused.
 */
using DorveDex.Pages.UserControls;
using DorveDex.Helpers;
using DorveDex.Managers.DataManager;
using DorveDex.Managers.NetworkManager;
using DorveDex.Constants;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace DorveDex.Pages
{
    /// <summary>
    /// Interaction logic for ComposeMediaUserControl.xaml
    /// </summary>
    public partial class ComposeMediaUserControl : UserControl
    {
        /// <summary>
        /// Both false means media library mode; only the tab handlers change these flags.
        /// </summary>
        bool isProject = false;
        bool isLocal = false;

        /// <summary>
        /// Leaves both flags false, so UploadClick treats this instance as media library mode.
        /// </summary>
        public ComposeMediaUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The arguments are not stored directly; the matching tab handler sets the fields and
        /// visuals. isLocal wins over isProject, and the null sender and args are fine because the
        /// handlers never read them.
        /// </summary>
        public ComposeMediaUserControl(bool isProject, bool isLocal)
        {
            InitializeComponent();

            if (isLocal)
                LocalImageButton_MouseUp_1(null, null);
            else if (isProject)
                ProjectsImageButton_MouseUp_1(null, null);
            else
                MediaLibraryImageButton_MouseUp_1(null, null);
        }

        void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            // All three panels share UploadClick, which decides from the flags which panel's data
            // to send.
            MediaLibraryRightPanel.AddClickListener(UploadClick);
            ProjectsRightPanel.AddClickListener(UploadClick);
            LocalEncodePanel.AddClickListener(UploadClick);

            // These stay disabled until UpdateScreenByPermission runs; the local tab is never
            // disabled here.
            MediaLibraryImageButton.IsEnabled = false;
            ProjectsImageButton.IsEnabled = false;


            if (DataManager.Instance.CurrentUser != null && DataManager.Instance.ShouldReloadPermission)
            {
                // The out parameter stores this request's id in a shared static field, which
                // FinishedDownloadingPermissions compares with each response id.
                ServerManager.GetUserPermissionsRequest(DataManager.Instance.CurrentUser.ApiToken, DataManager.Instance.CurrentUser.UserId,
                    FinishedDownloadingPermissions, this, out HttpRequestIdConstants.GetPermissionsFinishedId);
            }
            else
            {
                UpdateScreenByPermission((int)DataManager.Instance.CurrentPermission);
            }
        }

        void FinishedDownloadingPermissions(ResponseReceivedEventArgs e)
        {
            // Responses carrying any other id are ignored.
            if (HttpRequestIdConstants.GetPermissionsFinishedId == e.requestId)
            {
                if (!e.isError)
                {
                    DataManager.Instance.CurrentPermission = (int)e.responseObject;
                    // Clearing the flag makes later loads use the cached code instead of asking
                    // the server again.
                    DataManager.Instance.ShouldReloadPermission = false;
                    UpdateScreenByPermission((int)DataManager.Instance.CurrentPermission);
                }
                else
                {
                    // On error the server tabs stay disabled.
                    DialogHelper.ShowMessageDialog(e.responseObject.ToString());
                }
            }
        }

        void UpdateScreenByPermission(int permission)
        {
            // An unknown code enables nothing and shows no message, while PERMISSION_NOPERMISSION
            // leaves both tabs disabled and shows a dialog.
            if (permission == DTO.Permissions.PERMISSION_ADMINISTRATOR)
            {
                MediaLibraryImageButton.IsEnabled = true;
                ProjectsImageButton.IsEnabled = true;
            }
            else if (permission == DTO.Permissions.PERMISSION_MEDIALIBONLY)
            {
                MediaLibraryImageButton.IsEnabled = true;
            }
            else if (permission == DTO.Permissions.PERMISSION_PROJECTSONLY)
            {
                ProjectsImageButton.IsEnabled = true;
            }
            else if (permission == DTO.Permissions.PERMISSION_NOPERMISSION)
            {
                DialogHelper.ShowMessageDialog(ErrorMessageConstants.NoPermissions);
            }
        }

        void UploadClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception while hiding the settings window is ignored, so the upload still
                // proceeds.
                if (DataManager.Instance.SettingsWindows != null)
                    DataManager.Instance.SettingsWindows.Hide();
            }
            catch (System.Exception) { }

            // If the local form is incomplete this falls through to the message "No file selected!".
            if (isLocal && LocalEncodePanel.isDataFilledCorrectly())
            {
                // Hands the selected files and output path to a new UploadUserControl, which
                // replaces this control's content.
                this.Content = new UploadUserControl(LocalEncodePanel.FilePathsList, LocalEncodePanel.outputPath);
                return;
            }

            // Project mode needs both panels to validate, and the left panel supplies the folder
            // id, description and tags.
            if (isProject && ProjectsLeftPanel.isDataFilledCorrectly() && ProjectsRightPanel.isDataFilledCorrectly())
            {
                this.Content = new UploadUserControl(ProjectsRightPanel.FilePathsList,
                    ProjectsLeftPanel.GetFolderId(),
                    ProjectsLeftPanel.GetDescription(),
                    ProjectsLeftPanel.GetTags());
            }
            else if (!isProject && !isLocal && MediaLibraryLeftPanel.isDataFilledCorrectly() && MediaLibraryRightPanel.isDataFilledCorrectly())
            {
                // Media library mode, with neither flag set, sends the selected category id,
                // attributes and tags.
                this.Content = new UploadUserControl(MediaLibraryRightPanel.FilePathsList,
                    MediaLibraryLeftPanel.getSelectedCategoryId(),
                    MediaLibraryLeftPanel.GetMediaLibraryAttributes(),
                    MediaLibraryLeftPanel.GetTags());
            }
            else
            {
                // Shown whenever the active tab's validation fails, whatever part of the form is
                // missing.
                DialogHelper.ShowMessageDialog("No file selected!");
            }

        }

        void ProjectsImageButton_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            isProject = true;
            isLocal = false;
            // Each handler sets all three images and grids, so the result does not depend on which
            // tab was shown before.
            ProjectsImageButton.Source = new BitmapImage(new Uri("/Images/projects_tab_.png", UriKind.Relative));
            MediaLibraryImageButton.Source = new BitmapImage(new Uri("/Images/media_library_tab_.png", UriKind.Relative));
            LocalImageButton.Source = new BitmapImage(new Uri("/Images/tab_desktop_.png", UriKind.Relative));

            ProjectsGrid.Visibility = System.Windows.Visibility.Visible;
            MediaLibraryGrid.Visibility = System.Windows.Visibility.Hidden;
            LocalEncodeGrid.Visibility = System.Windows.Visibility.Hidden;

        }

        void MediaLibraryImageButton_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            isProject = false;
            isLocal = false;
            ProjectsImageButton.Source = new BitmapImage(new Uri("/Images/projects_tab.png", UriKind.Relative));
            MediaLibraryImageButton.Source = new BitmapImage(new Uri("/Images/media_library_tab.png", UriKind.Relative));
            LocalImageButton.Source = new BitmapImage(new Uri("/Images/tab_desktop_.png", UriKind.Relative));

            ProjectsGrid.Visibility = System.Windows.Visibility.Hidden;
            MediaLibraryGrid.Visibility = System.Windows.Visibility.Visible;
            LocalEncodeGrid.Visibility = System.Windows.Visibility.Hidden;
        }

        void LocalImageButton_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            isProject = false;
            isLocal = true;
            ProjectsImageButton.Source = new BitmapImage(new Uri("/Images/projects_tab.png", UriKind.Relative));
            MediaLibraryImageButton.Source = new BitmapImage(new Uri("/Images/media_library_tab_.png", UriKind.Relative));
            LocalImageButton.Source = new BitmapImage(new Uri("/Images/tab_desktop.png", UriKind.Relative));

            ProjectsGrid.Visibility = System.Windows.Visibility.Hidden;
            MediaLibraryGrid.Visibility = System.Windows.Visibility.Hidden;
            LocalEncodeGrid.Visibility = System.Windows.Visibility.Visible;
        }

        void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window is created once and kept in DataManager, so later clicks reuse it.
                if (DataManager.Instance.SettingsWindows == null)
                    DataManager.Instance.SettingsWindows = new MainWindow();

                // Each click gives it a fresh LoginUserControl with true and this control's host
                // window. A host that is not a MainWindow makes the cast throw, and the catch logs
                // it.
                DataManager.Instance.SettingsWindows.Content = new LoginUserControl(true,(MainWindow)Window.GetWindow(this));
                DataManager.Instance.SettingsWindows.Show();
                // Restores the window if it was minimized before focusing it.
                DataManager.Instance.SettingsWindows.WindowState = WindowState.Normal;
                DataManager.Instance.SettingsWindows.Focus();
            }
            catch (Exception ex)
            {
                Utils.LoggingUtils.WriteLogToFile("Exception starting settings screen: " + ex.Message);
            }
        }


    }
}
