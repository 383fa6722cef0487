/*
 * Collects a user's name, company and email, checks them in order, and posts them as a form to a
 * registration endpoint along with a hashed identifier. When the JSON reply reports success, it
 * writes two values to isolated storage and swaps this control's content for a compose view. The
 * click handler drives the whole flow: GetSha256 derives the identifier that is sent and saved,
 * and IsValidEmail gates the request. Each failure path ends in a message dialog without writing
 * to storage.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using Newtonsoft.Json.Linq;
using DorveDex.Utils;
using DorveDex.Constants;
using DorveDex.Helpers;

using DorveDex.Utils;

namespace DorveDex.Pages
{
    /// <summary>
    /// Interaction logic for RegisterUserControl.xaml
    /// </summary>
    public partial class RegisterUserControl
    {
        public RegisterUserControl()
        {
            InitializeComponent();
        }

        private async void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in the order name, company, email, and the first failure shows its dialog
            // with no request made. Only emptiness is tested, so whitespace-only text passes.
            if (NameTextBox.Text.Length > 0 && LastNameTextBox.Text.Length > 0)
            {
                if (CompanyTextBox.Text.Length > 0)
                {
                    if (EmailTextBox.Text.Length > 0 && IsValidEmail(EmailTextBox.Text))
                    {
                        var uid = NameTextBox.Text + "|" + EmailTextBox.Text;
                        var uidSha = GetSha256(uid);
                        //check registration
                        try
                        {
                            var client = new HttpClient();

                            var values = new List<KeyValuePair<string, string>>()
                            {
                                new KeyValuePair<string, string>("key", ServerConstants.REG_KEY),
                                new KeyValuePair<string, string>("first_name", NameTextBox.Text),
                                new KeyValuePair<string, string>("last_name", LastNameTextBox.Text),
                                new KeyValuePair<string, string>("company", CompanyTextBox.Text),
                                new KeyValuePair<string, string>("email", EmailTextBox.Text),
                                new KeyValuePair<string, string>("version", "windows"),
                                new KeyValuePair<string, string>("uid", uidSha)
                            };

                            var content = new FormUrlEncodedContent(values);
                            // A non-success HTTP status skips parsing and shows the connectivity
                            // message in the else branch.
                            var response = await client.PostAsync(ServerConstants.REGISTRATION_URL, content);

                            if (response.IsSuccessStatusCode)
                            {
                                var result = await response.Content.ReadAsStringAsync();

                                // A body that isn't JSON makes Parse throw, and that is handled by
                                // the general Exception catch below.
                                var jsonResult = JObject.Parse(result);
                                // A missing status token casts to null, so it falls to the form
                                // error message like any other value than "success".
                                if ((string)jsonResult.SelectToken("status") == "success")
                                {
                                    LoggingUtils.WriteLogToFile("Registration verified, activating");
                                    // Both values are written only after a confirmed success, and
                                    // the stored uid is the same hash that was sent to the server.
                                    IsolatedStorageUtils.EncryptAndSaveString("ifr", "1");
                                    IsolatedStorageUtils.EncryptAndSaveString("uid", uidSha);

                                    // Assigning Content replaces this whole registration form with
                                    // the new control.
                                    Content = new ComposeMediaUserControl(false, true);
                                }
                                else
                                {
                                    DialogHelper.ShowMessageDialog("An error occured while submitting your registration. Please be sure you have correctly filled in the registration form.");
                                }
                            }
                            else
                            {
                                DialogHelper.ShowMessageDialog("An error occured while submitting your registration. Please be sure you are connected to the internet, and that you have correctly filled in the registration form.");
                            }
                        }
                        catch (HttpRequestException ex)
                        {
                            LoggingUtils.WriteLogToFile("Caught HttpRequestException: " + ex);
                            DialogHelper.ShowMessageDialog("An error occured while submitting your registration. Please be sure you are connected to the internet.");
                        }
                        catch (Exception ex)
                        {
                            LoggingUtils.WriteLogToFile("Caught Exception: " + ex);
                            DialogHelper.ShowMessageDialog("An error occured while submitting your registration. Please be sure you are connected to the internet.");
                        }
                    }
                    else
                    {
                        DialogHelper.ShowMessageDialog("Please enter a valid email address.");
                    }
                }
                else
                {
                    DialogHelper.ShowMessageDialog("Please enter your company name.");
                }
            }
            else
            {
                DialogHelper.ShowMessageDialog("Please enter your name.");
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input and renders each of the 32 resulting bytes as two
        /// lowercase hex digits, giving a 64-character string. For example, a byte of 10 becomes
        /// "0a".
        /// </summary>
        private string GetSha256(string inString)
        {
            var hash = new System.Security.Cryptography.SHA256Managed();
            var hashString = new System.Text.StringBuilder();
            byte[] hashValue = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes(inString), 0, System.Text.Encoding.UTF8.GetByteCount(inString));
            foreach (byte hexdigit in hashValue)
            {
                hashString.Append(hexdigit.ToString("x2"));
            }

            return hashString.ToString();
        }

        /// <summary>
        /// Relies on the MailAddress constructor throwing on input it cannot parse. Any exception
        /// counts as invalid, and no other check is made.
        /// </summary>
        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
