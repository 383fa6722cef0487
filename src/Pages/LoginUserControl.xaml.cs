/*
 * Login form that, in settings mode, also edits the server address and user of the current
 * session. A login validates the three fields, writes the URL field into the static server
 * constants and starts a sign-in request whose callback is FinishedDownloadingData. The request id
 * written into HttpRequestIdConstants.LoginFinishedId lets the callback ignore other responses. On
 * success the user is stored on DataManager.Instance and optionally in isolated storage, and the
 * view moves to ComposeMediaUserControl. On a connection error the first attempt is retried once
 * with "/v2/" appended, and that suffix is removed again if the retry also fails.
 */
using MahApps.Metro.Controls;
using DorveDex.Utils;
using DorveDex.DTO;
using DorveDex.Helpers;
using DorveDex.Managers.DataManager;
using DorveDex.Managers.NetworkManager;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DorveDex.Constants;
using Newtonsoft.Json;


namespace DorveDex.Pages
{
    /// <summary>
    /// Interaction logic for LoginUserControl.xaml
    /// </summary>
    public partial class LoginUserControl : UserControl
    {
        /// <summary>
        /// True when opened as settings: shows the settings header and save button and fills the
        /// fields from the current user.
        /// </summary>
        private bool isSettings;
        /// <summary>
        /// Host window whose content is switched after a save or logout; it stays null with the
        /// parameterless constructor.
        /// </summary>
        private MainWindow mainWindow;
        /// <summary>
        /// Allows a single "/v2/" retry per user-started login; each click or Enter sets it again,
        /// and the retry clears it so retries cannot chain.
        /// </summary>
        private bool HaveToStartAgain = true;
        /// <summary>
        /// Records that "/v2/" was appended, so a failed retry removes exactly those four
        /// characters.
        /// </summary>
        private bool isV2Added;
        public LoginUserControl()
        {
            // Exceptions while loading the XAML are only logged, so construction itself does not
            // throw.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                LoggingUtils.WriteLogToFile("LoginUserControl constructor exception: " + ex.Message);
            }
        }

        public LoginUserControl(bool isSettings, MainWindow mw)
        {
            try
            {
                InitializeComponent();
                this.isSettings = isSettings;
                this.mainWindow = mw;
            }
            catch (Exception ex)
            {
                LoggingUtils.WriteLogToFile("LoginUserControl(bool isSettings,MainWindow mw) constructor exception: " + ex.Message);
            }
        }

        private void LockScreen()
        {
            if (!LogInProgressRing.IsActive)
            {
                LogInProgressRing.IsActive = true;
            }
        }

        private void UnlockScreen()
        {
            if (LogInProgressRing.IsActive)
            {
                LogInProgressRing.IsActive = false;
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Re-arms the one "/v2/" retry for a fresh attempt.
            HaveToStartAgain = true;
            LogInClick();
        }

        private void LogInClick()
        {
            try
            {
                // log in
                if (UsernameEditField.Text.Length > 0 && PasswordField.Password.Length > 0 && RalmetoURLEditField.Text.Length > 0)
                {
                    LockScreen();
                    // These are static values, so they keep the new address after this call
                    // whatever the result; a field of "server" gives BASE_HTTP_PREFIX followed by
                    // "server".
                    ServerConstants.BASE_HTTP_USER_URL = RalmetoURLEditField.Text;
                    ServerConstants.BASE_RALMETO_URL = ServerConstants.BASE_HTTP_PREFIX + ServerConstants.BASE_HTTP_USER_URL;
                    // The out argument receives this request's id, which the callback compares
                    // against each response's id.
                    ServerManager.LaunchSignInRequest(UsernameEditField.Text, PasswordField.Password, FinishedDownloadingData, this, out HttpRequestIdConstants.LoginFinishedId);
                }
                else
                {
                    DialogHelper.ShowMessageDialog(ErrorMessageConstants.FillUpTheFields);
                }
            }
            catch (Exception ex)
            {
                LoggingUtils.WriteLogToFile("LogInClick exception: " + ex.Message);
                // Turning the ring off here means a request that failed to start does not leave it
                // spinning.
                UnlockScreen();
                DialogHelper.ShowMessageDialog(ex.Message);
            }
        }


        private void FinishedDownloadingData(ResponseReceivedEventArgs e)
        {
            try
            {
                // Responses carrying any other request id fall through untouched.
                if (HttpRequestIdConstants.LoginFinishedId == e.requestId)
                {
                    if (e.isError == false)
                    {
                        UnlockScreen();
                        // A successful response that is not a UserObject stops the ring but
                        // changes nothing else.
                        if (e.responseObject is UserObject)
                        {
                            DataManager.Instance.ShouldReloadPermission = true;
                            DataManager.Instance.CurrentUser = (UserObject)e.responseObject;
                            // The URL and user name come from the form rather than from the
                            // response.
                            DataManager.Instance.CurrentUser.RalmetoUrl = ServerConstants.BASE_HTTP_USER_URL;
                            DataManager.Instance.CurrentUser.UserName = UsernameEditField.Text;

                            if (RememberMeCheckBox.IsChecked == true)
                            {
                                // Remember me saves the whole user object; leaving it unchecked
                                // wipes isolated storage and with it any earlier saved login.
                                IsolatedStorageUtils.SaveUserObject(DataManager.Instance.CurrentUser);
                            }
                            else
                            {
                                IsolatedStorageUtils.ClearIsolatedStorage();
                            }

                            // mainWindow is set only by the settings constructor, so only the
                            // settings window hides itself after a successful save. The plain
                            // login view that Log out leaves sits in the main window itself.
                            if (this.mainWindow != null)
                            {
                                this.mainWindow.Content = new ComposeMediaUserControl(false, true);
                                Window win = Window.GetWindow(this);
                                if (win != null)
                                {
                                    win.Hide();
                                }
                            }
                            else
                            {
                                Window.GetWindow(this).Content = new ComposeMediaUserControl(false, true);
                            }
                        }
                    }
                    else
                    {
                        // Only a connection error on the first try is retried; any other error
                        // goes straight to the dialog.
                        if (HaveToStartAgain)
                        {
                            if (e.isConnectionError)
                            {
                                // Changing the field is how the retry picks up the new address,
                                // since LogInClick reads it again; "server" becomes "server/v2/".
                                // The return skips UnlockScreen, so the ring keeps spinning during
                                // the retry.
                                RalmetoURLEditField.Text = RalmetoURLEditField.Text + "/v2/";
                                HaveToStartAgain = false;
                                isV2Added = true;
                                LogInClick();
                                return;
                            }
                        }
                        UnlockScreen();
                        if (this.isV2Added)
                        {
                            // Cuts the four characters of "/v2/", turning "server/v2/" back into
                            // "server" so the field shows what the user typed.
                            RalmetoURLEditField.Text = RalmetoURLEditField.Text.Substring(0, RalmetoURLEditField.Text.Length - 4);
                            isV2Added = false;
                        }
                        // The error response's text becomes the dialog message.
                        DialogHelper.ShowMessageDialog(e.responseObject.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions in the callback are logged and not shown to the user.
                LoggingUtils.WriteLogToFile("FinishedDownloadingData exception: " + ex.Message);
            }
        }

        private void PasswordField_GotFocus_1(object sender, RoutedEventArgs e)
        {
            // The hint hides while the box has focus and returns on blur only when the box is
            // empty.
            PasswordHint.Visibility = Visibility.Hidden;
        }

        private void PasswordField_LostFocus_1(object sender, RoutedEventArgs e)
        {
            if (PasswordField.Password.Length > 0)
            {
                PasswordHint.Visibility = Visibility.Hidden;
            }
            else
            {
                PasswordHint.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// IF settings show settings page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
                VersionTextBox.Focus();
                if (isSettings)
                {
                    SettingHeader.Visibility = Visibility.Visible;
                    LogInButton.Visibility = Visibility.Hidden;
                    SettingsButton.Visibility = Visibility.Visible;
                    // Settings mode reads CurrentUser; if no user is set, the exception is logged
                    // and the remember-me checkbox is left unset.
                    RalmetoURLEditField.Text = DataManager.Instance.CurrentUser.RalmetoUrl;
                    UsernameEditField.Text = DataManager.Instance.CurrentUser.UserName;
                }
                // The checkbox reflects whether a user is saved in isolated storage.
                if (IsolatedStorageUtils.GetUserObject() != null)
                {
                    RememberMeCheckBox.IsChecked = true;
                }
                else
                {
                    RememberMeCheckBox.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                LoggingUtils.WriteLogToFile("LoginUserControl - UserControl_Loaded_1 exception: " + ex.Message);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Clears the session, puts a plain login view into the host window and hides this
            // settings window.
            LogoutHelper.PerformLogout();
            this.mainWindow.Content = new LoginUserControl();
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                win.Hide();
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // Hiding rather than closing keeps the shared settings window usable for later.
            Window win = Window.GetWindow(this);
            if (win != null)
            {
                win.Hide();
            }
        }

        /// <summary>
        /// Runs the action only for Return and ignores every other key; together the handlers below
        /// move URL to user name to password and then log in.
        /// </summary>
        public static void isEnter(Action action, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                action();
            }
        }

        private void PasswordField_KeyDown_1(object sender, KeyEventArgs e)
        {
            isEnter(() => {
                // Enter in the password box acts like the login button, re-arming the retry as
                // well.
                HaveToStartAgain = true;
                LogInClick();
            }, e);
        }

        private void RalmetoURLEditField_KeyDown_1(object sender, KeyEventArgs e)
        {
            isEnter(() => {
                UsernameEditField.Focus();
            }, e);
        }

        private void UsernameEditField_KeyDown_1(object sender, KeyEventArgs e)
        {
            isEnter(() => {
                PasswordField.Focus();
            }, e);
        }
    }
}
