/*
 * Gathers files for upload from drag-and-drop or an open-file dialog, shows each one as a
 * DroppedFilesUserControl, and keeps FilePathsList in step with the shown controls. At load, a Tag
 * equal to the string "true" switches the control into media-library mode. In that mode only
 * videos and a few extensions are accepted, and the names of rejected files are collected into one
 * error dialog per batch. In any other mode every file is accepted. Dropped folders are walked
 * recursively, and every path goes through AddFileToContainer, which skips paths already listed.
 * The upload button's handler is supplied from outside through AddClickListener.
 */
using Microsoft.Win32;
using DorveDex.DTO;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DorveDex.Helpers;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using FileAttributes = System.IO.FileAttributes;
using GridUnitType = System.Windows.GridUnitType;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using UserControl = System.Windows.Controls.UserControl;

namespace DorveDex.Pages.UserControls
{
    /// <summary>
    /// Interaction logic for MediaLibraryRight.xaml
    /// </summary>
    public partial class MediaLibraryRight : UserControl
    {
        /// <summary>
        /// Stays null until the first batch is added, and isDataFilledCorrectly treats null and
        /// empty alike.
        /// </summary>
        public List<FileToUpload> FilePathsList {get;set;}
        private bool isMediaLibrary;
        /// <summary>
        /// Comma-separated names of the files rejected in the current batch. It is reset at the
        /// start of each AddFilesByPathArray call.
        /// </summary>
        private string errormessage = "";
        public MediaLibraryRight()
        {   
            
            InitializeComponent();
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            if (Tag != null)
            {
                // Any Tag other than the string "true" leaves the control in projects mode, which
                // accepts every file.
                isMediaLibrary = Tag.Equals("true");
            }
            if (!isMediaLibrary)
            {
                ProjectsText.Visibility = Visibility.Visible;
                MediaLibraryText.Visibility = Visibility.Hidden;
            }
        }

        private void Grid_DragEnter_1(object sender, DragEventArgs e)
        {
            // Only file drops show the copy cursor, and other data keeps the default effect.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effects = DragDropEffects.Copy;
        }

        private void Grid_Drop_1(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                AddFilesByPathArray((string[])e.Data.GetData(DataFormats.FileDrop));
        }

        private void AddFilesByPathArray(string[] files)
        {
            if (FilePathsList == null)
            {
                FilePathsList = new List<FileToUpload>();
            }
            errormessage = "";
            foreach (var file in files)
            {
                // Each path is checked for the directory attribute, so dropped folders are
                // expanded into their files.
                var attr = System.IO.File.GetAttributes(file);
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    WalkDirectory(new DirectoryInfo(file));
                }

                else
                {
                    AddFileToContainer(file);
                }
            }

            // The placeholder shows only while no file control is listed, which includes the case
            // where every dropped file was rejected.
            if (FilesContainerStackPanel.Children.Count > 0)
            {
                FilesPlaceHolder.Visibility = Visibility.Hidden;
            }
            else
            {
                FilesPlaceHolder.Visibility = Visibility.Visible;
            }

            if (errormessage != null && errormessage.Length>0) {
                // Names stop being collected once the message reaches 500 characters, but the name
                // that crosses the limit is still appended. For example, at 490 characters, a
                // 20-character name plus its separator gives 512, and the suffix is shown.
                DialogHelper.ShowMessageDialog("File type not supported: "+errormessage+ (errormessage.Length > 500 ? " and more...":""));


            }
        }            

        private void AddFileToContainer(string filepath)
        {
            // Paths already in the list are skipped, so dropping the same file twice adds only one
            // entry.
            if (FileToUpload.ContainsFilePath(FilePathsList, filepath))
            {
                return;
            }
            // The control is built before the type check, so for a rejected file it only supplies
            // the name used in the error message.
            var droppedFile = new DroppedFilesUserControl(filepath, Image_MouseUp_1, isMediaLibrary, true);
            // The media library accepts video, as judged by FileToUpload.IsVideo, or the listed
            // extensions. The EndsWith match is case-sensitive.
            if (isMediaLibrary && (droppedFile.FileToUpload.IsVideo || filepath.EndsWith(".jpg") || filepath.EndsWith(".gif") || filepath.EndsWith(".png") ||
                                   filepath.EndsWith(".mp3") ||filepath.EndsWith(".pdf")))
            {
                 FilePathsList.Add(droppedFile.FileToUpload);
                 FilesContainerStackPanel.Children.Add(droppedFile);
            }
            else if (!isMediaLibrary)
            {
                FilePathsList.Add(droppedFile.FileToUpload);
                FilesContainerStackPanel.Children.Add(droppedFile);
            }
            else
            {
                if (errormessage!=null && errormessage.Length < 500)
                {
                    errormessage = errormessage + droppedFile.FileToUpload.GetFileName()+", ";
                }
                
            }
               
        }

        private void WalkDirectory(DirectoryInfo directory)
        {
            // A folder's files are added before its subfolders are entered, so the walk runs depth
            // first.
            foreach (var file in directory.GetFiles())
            { 
                AddFileToContainer(file.FullName);
            }
            DirectoryInfo[] subdirectories = directory.GetDirectories();
            foreach (var dirInfo in subdirectories)
            {
                WalkDirectory(dirInfo);
            }
        }

        private void Image_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            // The clicked Image's Tag is expected to hold its DroppedFilesUserControl. Both the
            // control and its FileToUpload are removed, so the panel and the list stay matched.
            var droppedFile = (DroppedFilesUserControl)((Image)sender).Tag;
            FilesContainerStackPanel.Children.Remove(droppedFile);
            FilePathsList.Remove(droppedFile.FileToUpload);
            if (FilesContainerStackPanel.Children.Count > 0)
            {
                FilesPlaceHolder.Visibility = Visibility.Hidden;
            }
            else
            {
                FilesPlaceHolder.Visibility = Visibility.Visible;
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            // The filter shows every file, and AddFileToContainer decides later which types are
            // supported.
            dialog.Filter = "Media Files|*.*";
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                AddFilesByPathArray(dialog.FileNames);
           
            }
        }

        public void AddClickListener(RoutedEventHandler buttonClick)
        {
            // Removing the handler first means repeated calls with the same handler subscribe it
            // only once.
            UploadButton.Click -= buttonClick;
            UploadButton.Click += buttonClick;
        }

        public bool isDataFilledCorrectly()
        {
            return FilePathsList != null && FilePathsList.Count>0;
        }
    }
}
