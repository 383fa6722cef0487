/*
 * Builds one row of the file list for a single dropped path. The constructor turns the path into a
 * FileToUpload by running ffprobe on it, shows only the file name, and attaches the caller's
 * delete handler to the delete button. For videos, the format combo box is filled with decoding
 * options derived from the source width and height. Each selection change, plus one direct call
 * during construction, writes the chosen resolution or the do-not-encode flag into the shared
 * VideoDetail. Every handler checks IsVideo first, because VideoDetail is only assigned when the
 * probe runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorveDex.Constants;
using DorveDex.DTO;
using System.Diagnostics;
using DorveDex.Utils;

namespace DorveDex.Pages.UserControls
{
    /// <summary>
    /// Interaction logic for DroppedFilesUserControl.xaml
    /// </summary>
    public partial class DroppedFilesUserControl : UserControl
    {
        /// <summary>
        /// The record handed to the owning list; the selection and checkbox handlers below change
        /// its VideoDetail in place.
        /// </summary>
        public FileToUpload FileToUpload { get; set; }

        public DroppedFilesUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// mbeh runs when the delete button is released; the negation of isMediaLibrary is passed
        /// on to GetDecodingOptionsByWH.
        /// </summary>
        public DroppedFilesUserControl(String FileName, MouseButtonEventHandler mbeh, Boolean isMediaLibrary, Boolean hasPreserveOriginal = false)
        {
            InitializeComponent();
            // save file path on DTO
            this.FileToUpload = UpdateDTO(FileName);

            // display file name only on UI
            String[] fileArray = FileName.Split('\\');
            // Keeps the text after the last backslash, e.g. "C:\Videos\clip.mp4" shows "clip.mp4";
            // a path with no backslash is shown whole.
            FileNameTextBlock.Text = fileArray[fileArray.Length - 1];

            if (!hasPreserveOriginal)
            {
                preserveOriginalCheckbox.Visibility = Visibility.Hidden;
            }

            // wire up delete button
            DeleteButton.MouseUp -= mbeh;
            DeleteButton.MouseUp += mbeh;
            // The shared delete handler reads this Tag to learn which row to remove.
            DeleteButton.Tag = this;

            if(FileToUpload.IsVideo)
            {
                // get display options
                SelectFormatComboBox.ItemsSource = ffmpegConstants.GetDecodingOptionsByWH(FileToUpload.VideoDetail.VideoWidth, FileToUpload.VideoDetail.VideoHeight, !isMediaLibrary);
                // Index 0 is selected and the handler is called directly, so VideoDetail holds a
                // choice before the user touches the combo box; the handler never reads its null
                // arguments.
                SelectFormatComboBox.SelectedIndex = 0;
                DoNotEncodeCheckBox_Checked_1(null, null);
                SelectFormatComboBox.SelectionChanged -= DoNotEncodeCheckBox_Checked_1;
                SelectFormatComboBox.SelectionChanged += DoNotEncodeCheckBox_Checked_1;
            }
            else
            {
                SelectFormatComboBox.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// An option with positive width and height means encode to that size, e.g. 1280x720 sets
        /// DesiredWidth 1280, DesiredHeight 720 and DoNotEncode false; a null selection or any
        /// non-positive dimension sets DoNotEncode true and leaves the desired size as it was.
        /// </summary>
        private void DoNotEncodeCheckBox_Checked_1(object sender, SelectionChangedEventArgs e)
        {
            if(FileToUpload.IsVideo)
            {
                DecodingOption selectedOption = (DecodingOption)SelectFormatComboBox.SelectedItem;
                // if not "Do Not Encode" selected
                if (selectedOption != null && selectedOption.Height > 0 && selectedOption.Width > 0)
                {
                    // desired output resolution
                    FileToUpload.VideoDetail.DesiredHeight = selectedOption.Height;
                    FileToUpload.VideoDetail.DesiredWidth = selectedOption.Width;
                    FileToUpload.VideoDetail.DoNotEncode = false;
                }
                else // update object data with user's selection
                {
                    FileToUpload.VideoDetail.DoNotEncode = true;
                }
            }
        }

        // determine file type
        private FileToUpload UpdateDTO(string FilePath)
        {
            
            FileToUpload file = new FileToUpload();
            file.FilePath = FilePath;
                   
            // get size
            System.IO.FileInfo info = new System.IO.FileInfo(FilePath);
            // FileInfo.Length throws if the path does not name an existing file, so a vanished
            // file fails here before any probe.
            file.FileSize = info.Length;
            // Starts as not-a-video; paths skipped by the extension check below return this way
            // with no VideoDetail, and the list control then reports them as unsupported.
            file.IsVideo = false;

            // if not a video with extension in the list below, FFPROBE returns error causing app to crash
            if (!FilePath.EndsWith(".jpg") && !FilePath.EndsWith(".gif") && !FilePath.EndsWith(".png") && !FilePath.EndsWith(".mp3") && !FilePath.EndsWith(".pdf") && !FilePath.EndsWith(".txt") && !FilePath.EndsWith(".nfo") && !FilePath.EndsWith(".m4a"))
            {
                // check video details
                ProcessStartInfo StartInfo = new ProcessStartInfo("FFMPEG\\ffprobe.exe");
                // The shell is off and no window is shown so that both output streams can be
                // redirected and read here; the path is relative, so it resolves against the
                // working directory.
                StartInfo.ErrorDialog = false;
                StartInfo.UseShellExecute = false;
                StartInfo.RedirectStandardOutput = true;
                StartInfo.RedirectStandardError = true;
                StartInfo.CreateNoWindow = true;
                // -v quiet suppresses logging, -print_format json makes the report JSON,
                // -show_streams lists every stream and -show_format_entry duration adds the
                // container duration; the path is quoted so spaces survive.
                StartInfo.Arguments = "-v quiet -print_format json -show_format_entry duration -show_streams \"" + FilePath + "\"";

                Process p = Process.Start(StartInfo);
                String res = "";

                /*
                 * For some reason ffprobe dumps its json output over the error datareceiver...?
                 */
                p.ErrorDataReceived += new DataReceivedEventHandler(
                   (object sender, DataReceivedEventArgs errorLine) => {
                       if (errorLine.Data != null)
                       {
                           res += errorLine.Data;
                       }
                   });
                p.OutputDataReceived += new DataReceivedEventHandler(
                    (object sender, DataReceivedEventArgs outputLine) =>
                    {
                        if(outputLine.Data != null)
                        {              
                               res += outputLine.Data;
                        }
                    });

                // Asynchronous reading must begin before WaitForExit so neither redirected pipe
                // fills and stalls ffprobe; the parameterless WaitForExit also waits for those
                // reads to finish, so res is complete afterwards.
                p.BeginErrorReadLine();
                p.BeginOutputReadLine();
                p.WaitForExit();
                p.Dispose();

                bool isVideo = false;

                // VideoDetail parses the combined output and reports through isVideo whether it is
                // a video.
                file.VideoDetail = new VideoDetail(res, out isVideo);
                // Only this flag decides whether the list keeps the file.
                file.IsVideo = isVideo;
                LoggingUtils.WriteLogToFile("FilePath: " + FilePath + ",    Size: " + file.FileSize + ",     IsVideo: " + isVideo);
                LoggingUtils.WriteLogToFile("FFprobe response: " + res);
            }

            return file;
            
        }

        /// <summary>
        /// Acts on videos only, since non-video files have no VideoDetail to update.
        /// </summary>
        private void preserveOriginalCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (FileToUpload.IsVideo)
            {
                FileToUpload.VideoDetail.PreserveOriginal = true;
            }
        }

        private void preserveOriginalCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (FileToUpload.IsVideo)
            {
                FileToUpload.VideoDetail.PreserveOriginal = false;
            }
        }
    }
}
