/*
 * Gathers video files for local encoding from drag-and-drop or a multi-select open dialog, walking
 * dropped folders recursively. Each path becomes a DroppedFilesUserControl row, and only rows
 * whose probe reports a video are kept, in both FilePathsList and the panel. Names of rejected
 * files are collected into errormessage and shown in one dialog per batch. A row's delete button
 * removes it from both collections. The owner wires the upload button through AddClickListener and
 * can check isDataFilledCorrectly; on load, an image fetched by an HTTP POST is shown, and
 * clicking it opens a link.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Diagnostics;
using DorveDex.Utils;
using DorveDex.DTO;
using System.Net.Http;
using DorveDex.Constants;
using DorveDex.Helpers;
using Newtonsoft.Json.Linq;

namespace DorveDex.Pages.UserControls
{
    /// <summary>
    /// Interaction logic for LocalEncodeUserControl.xaml
    /// </summary>
    public partial class LocalEncodeUserControl : UserControl
    {
        /// <summary>
        /// Kept in step with FilesContainerStackPanel's children, which are added and removed
        /// together; it stays null until the first batch of files arrives.
        /// </summary>
        public List<FileToUpload> FilePathsList { get; set; }

        /// <summary>
        /// Destination folder for encoded output, set to a default when the control loads and
        /// replaced by the folder browser.
        /// </summary>
        public string outputPath;
        /// <summary>
        /// Passed to every row this control creates.
        /// </summary>
        private bool isMediaLibrary;

        /// <summary>
        /// Both are filled by loadAd from the "asset" and "url" fields of the server's JSON.
        /// </summary>
        private string adImage;
        private string adUrl;
        
        public LocalEncodeUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Comma-separated names of rejected files for the current batch; it is cleared at the
        /// start of each batch.
        /// </summary>
        private String errormessage = "";

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            // load default output location
            outputPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\Ralmeto RTVE Output";
            SelectOutPathLabel.Text = outputPath;
            // loadAd is async void, so loading is not held up by the request and its exceptions
            // are handled inside it.
            loadAd();
        }

        private void Grid_DragEnter_1(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            { 
                // Copy marks the drop as accepted; other data leaves the effect as it was, so no
                // drop is offered.
                e.Effects = DragDropEffects.Copy;
            }
        }

        private void Grid_Drop_1(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                AddFilesByPathArray((string[])e.Data.GetData(DataFormats.FileDrop));
            }
        }

        private void AddFilesByPathArray(string[] files)
        {
            if (FilePathsList == null)
            {
                FilePathsList = new List<FileToUpload>();
            }
            errormessage = "";
            // recurse into folders
            foreach (string file in files)
            {
                // GetAttributes throws for a path that does not exist, which ends the whole batch
                // at that point.
                FileAttributes attr = File.GetAttributes(file);
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                    WalkDirectory(new System.IO.DirectoryInfo(file));
                else
                {
                    AddFileToContainer(file);
                }
            }
            if (FilesContainerStackPanel.Children.Count > 0)
            {
                // new files added, hide placeholder image
                FilesPlaceHolder.Visibility = Visibility.Hidden;
            }
            else
            {
                // no files exist, restore placeholder image
                FilesPlaceHolder.Visibility = Visibility.Visible;
            }

            if (errormessage != null && errormessage.Length > 0)
            {
                // Names are appended only while the message is under 500 characters, e.g. 495 plus
                // a 12-character name gives 507, which adds "and more..." here.
                DialogHelper.ShowMessageDialog("File type not supported: " + errormessage + (errormessage.Length > 500 ? " and more..." : ""));
            }
        }

        private void AddFileToContainer(string filepath)
        {
            // don't add duplicates
            if (!FileToUpload.ContainsFilePath(FilePathsList, filepath))
            {
                // Building the row runs ffprobe synchronously, so each file blocks the UI thread
                // until its probe ends, even if the file is later rejected.
                DroppedFilesUserControl newFile = new DroppedFilesUserControl(filepath, Image_MouseUp_1, isMediaLibrary, false);
                if(newFile.FileToUpload.IsVideo)
                {
                    FilePathsList.Add(newFile.FileToUpload);
                    FilesContainerStackPanel.Children.Add(newFile);
                }
                else
                {
                    // Non-video names are reported but never stored, so dropping the same
                    // non-video again reports it again.
                    if (errormessage != null && errormessage.Length < 500)
                    {
                        errormessage = errormessage + newFile.FileToUpload.GetFileName() + ", ";
                    }
                }
            }
        }

        private void WalkDirectory(System.IO.DirectoryInfo directory)
        {
            // Files are handled before subfolders, depth-first, so rows appear in that order.
            System.IO.FileInfo[] files = directory.GetFiles();

            foreach (System.IO.FileInfo f in files)
            {
                AddFileToContainer(f.FullName);
            }

            System.IO.DirectoryInfo[] childDirectories = directory.GetDirectories();

            foreach (System.IO.DirectoryInfo d in childDirectories)
            {
                WalkDirectory(d);
            }
        }

        /// <summary>
        /// sender is the row's delete image; its Tag holds the row, set in the row's constructor.
        /// </summary>
        private void Image_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // deletes file from workspace
            DroppedFilesUserControl parent = (DroppedFilesUserControl) ((Image)sender).Tag;
            FilesContainerStackPanel.Children.Remove(parent);
            FilePathsList.Remove(parent.FileToUpload);

            if(FilesContainerStackPanel.Children.Count > 0)
            {
                // files exist, hide placeholder image
                FilesPlaceHolder.Visibility = Visibility.Hidden;
            }
            else
            {
                // no files exist, restore placeholder image
                FilesPlaceHolder.Visibility = Visibility.Visible;
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            OpenFileDialog op = new OpenFileDialog();
            op.Multiselect = true;
            // Any file may be picked; the probe in each row decides whether it is kept.
            op.Filter = "Media Files|*.*";

            if (op.ShowDialog() == true)
            {
                AddFilesByPathArray(op.FileNames);
            }
        }

        // adds click listener
        public void AddClickListener(RoutedEventHandler buttonClick)
        {
            // Detach-then-attach means calling this twice with the same handler still fires it
            // only once.
            UploadButton.Click -= buttonClick;
            UploadButton.Click += buttonClick;
        }

        public Boolean isDataFilledCorrectly()
        {
            // True only when at least one video row is listed.
            return FilePathsList != null && FilePathsList.Count > 0;
        }

        private void SelectOutPathButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "Select the location where you want the encoded video files to be saved.";
            System.Windows.Forms.DialogResult result = fbd.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                outputPath = fbd.SelectedPath;
                SelectOutPathLabel.Text = outputPath;
            }
        }

        private async void loadAd()
        {
            // An empty default means no stored uid, so no request is sent.
            var uid = IsolatedStorageUtils.DecryptAndLoadString("uid", "");

            if (uid.Length > 0)
            {
                try
                {
                    HttpClient client = new HttpClient();
                    List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
                    values.Add(new KeyValuePair<string, string>("uid", uid));

                    var content = new FormUrlEncodedContent(values);
                    HttpResponseMessage response = await client.PostAsync(ServerConstants.AD_URL, content);
                    // A non-success status throws HttpRequestException, which the first catch
                    // logs.
                    response.EnsureSuccessStatusCode();
                    String result = await response.Content.ReadAsStringAsync();
                    LoggingUtils.WriteLogToFile("Got ad data: " + result);

                    JObject o = JObject.Parse(result);

                    adImage = (string)o.SelectToken("asset");
                    adUrl = (string)o.SelectToken("url");

                    var bi = new System.Windows.Media.Imaging.BitmapImage();
                    bi.BeginInit();
                    // A missing or relative asset value makes this throw, which the general catch
                    // logs, and no image is shown.
                    bi.UriSource = new Uri(adImage, UriKind.Absolute);
                    bi.EndInit();

                    this.adImageArea.Source = bi;
                }
                catch (HttpRequestException ex)
                {
                    LoggingUtils.WriteLogToFile("Caught HttpRequestException: " + ex.ToString());
                }
                catch (Exception exp)
                {
                    LoggingUtils.WriteLogToFile("Caught Exception: " + exp.ToString());
                }
            }
        }
       
        private void adImageArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Uri adUri;
            // Only an absolute http or https link from the server is opened; anything else,
            // including no data yet, falls back to the fixed page.
            if (adUrl != null && Uri.TryCreate(adUrl, UriKind.Absolute, out adUri) && (adUri.Scheme == Uri.UriSchemeHttp || adUri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(adUrl);
            }
            else
            {
                Process.Start("http://www.videovendor.example/demo");
            }
        }
    }
}
