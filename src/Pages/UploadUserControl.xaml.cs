/*
 * Runs a batch of files through encode-then-upload, one file at a time, with each step's
 * completion starting the next rather than a loop. StartNextFile advances fileIndex and routes the
 * file: videos to be encoded go to StartEncoding, which runs ffmpeg and reads progress from its
 * error output. When the process exits, EncodingFinished runs on the UI thread and either records
 * a failure, counts a local success, or queues paths in pendingUploads. UploadNext sends those
 * paths one request at a time, and UploadFinished calls it again until the list is empty. The file
 * is then counted as done or failed. Past the last file, ShowResult swaps in a summary screen; the
 * constructor used (outputPath, folderID or mediaTypeId) decides every branch on the way.
 */
using DorveDex.Constants;
using DorveDex.DTO;
using DorveDex.Helpers;
using DorveDex.Managers.DataManager;
using DorveDex.Managers.NetworkManager;
using DorveDex.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace DorveDex.Pages
{
    /// <summary>
    /// Interaction logic for UploadUserControl.xaml. Works through the files one at a time:
    /// encodes a video with ffmpeg, then, outside local mode, uploads it.
    /// </summary>
    public partial class UploadUserControl : UserControl
    {
        private List<FileToUpload> files;
        /// <summary>
        /// Set only for local encoding. Otherwise mediaTypeId tells the media library from a
        /// project folder.
        /// </summary>
        private string outputPath;
        private double folderID = double.NaN;
        private string description;
        private List<string> tags;
        private string mediaTypeId;
        private List<MediaAttributeType> mediaAttributes;

        /// <summary>
        /// Each file whose start of encoding, encoding, or any of its uploads failed; handed to the
        /// summary screen.
        /// </summary>
        private List<FileToUpload> failedFiles = new List<FileToUpload>();
        /// <summary>
        /// Files that finished: encoded in local mode, or with every queued upload accepted
        /// otherwise.
        /// </summary>
        private int doneCounter;
        /// <summary>
        /// Starts before the first file so that the first increment in StartNextFile lands on index
        /// 0.
        /// </summary>
        private int fileIndex = -1;
        /// <summary>
        /// What is left to upload of the current file: the encoded file and, with
        /// PreserveOriginal, the original.
        /// </summary>
        private List<string> pendingUploads = new List<string>();
        /// <summary>
        /// Set by any failed upload of the current file; the remaining uploads still run, and the
        /// flag is read only once pendingUploads is empty.
        /// </summary>
        private bool currentFileFailed;
        /// <summary>
        /// Filled through the out argument of each upload launch; UploadFinished ignores any reply
        /// whose id differs.
        /// </summary>
        private int uploadRequestId;
        private Process ffmpegProcess;
        /// <summary>
        /// Reset to 0 per file; progress is computed only after a duration above 0 has been read.
        /// </summary>
        private double durationMillisec;
        /// <summary>
        /// Written on the thread that reads ffmpeg's error output and read in EncodingFinished once
        /// the process has exited.
        /// </summary>
        private bool noSpaceLeft;
        private MainWindow mainWindow;

        /// <summary>
        /// Local encoding: a non-null outputPath makes every later step write the .mp4 into that
        /// folder and skip uploading.
        /// </summary>
        public UploadUserControl(List<FileToUpload> files, string outputPath)
        {
            InitializeComponent();
            this.files = files;
            this.outputPath = outputPath;
        }

        /// <summary>
        /// Project upload: mediaTypeId stays null, so UploadNext takes the project branch.
        /// </summary>
        public UploadUserControl(List<FileToUpload> files, double folderID, string description, List<string> tags)
        {
            InitializeComponent();
            this.files = files;
            this.folderID = folderID;
            this.description = description;
            this.tags = tags;
        }

        /// <summary>
        /// Media library upload: a non-null mediaTypeId selects the media library request in
        /// UploadNext.
        /// </summary>
        public UploadUserControl(List<FileToUpload> files, string mediaTypeId, List<MediaAttributeType> mediaAttributes, List<string> tags)
        {
            InitializeComponent();
            this.files = files;
            this.mediaTypeId = mediaTypeId;
            this.mediaAttributes = mediaAttributes;
            this.tags = tags;
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Registered so that closing the main window can stop a running conversion.
            mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.currentUploadUserControl = this;
            }
            // Only the first file is started here; each later one starts from the end of the
            // previous file's encode or uploads.
            StartNextFile();
        }

        private void StartNextFile()
        {
            fileIndex++;
            // With 3 files, fileIndex runs 0, 1 and 2, and reaching 3 shows the result; an empty
            // list shows it at once.
            if (fileIndex >= files.Count)
            {
                ShowResult();
                return;
            }
            FileToUpload file = files[fileIndex];
            currentFileFailed = false;
            // The shown counter is 1-based, so index 0 reads "File 1 of 3".
            FileCounterText.Text = "File " + (fileIndex + 1) + " of " + files.Count;
            FileNameText.Text = file.GetFileName();

            // Files that are not videos, and videos marked DoNotEncode, skip ffmpeg; in upload
            // mode they are sent unchanged.
            if (file.IsVideo && !file.VideoDetail.DoNotEncode)
            {
                StartEncoding(file);
            }
            else if (outputPath != null)
            {
                // Local mode leaves a video marked "Do not encode" out: neither encoded nor failed.
                StartNextFile();
            }
            else
            {
                // A single queued path, so the file counts as done after one accepted upload.
                pendingUploads.Add(file.FilePath);
                UploadNext();
            }
        }

        private void StartEncoding(FileToUpload file)
        {
            // The bar type is 1 while encoding and 0 while uploading (see UploadNext).
            FileProgressBar.Type = 1;
            FileProgressBar.Percent = 0;
            // Clears what the previous file's handlers left, so its duration or space error can't
            // affect this file.
            durationMillisec = 0;
            noSpaceLeft = false;
            try
            {
                // The output name is the source name without its extension plus ".mp4". Two
                // sources with the same base name therefore get the same path, and -y lets ffmpeg
                // overwrite it.
                string folder = outputPath != null ? outputPath : Path.Combine(Path.GetTempPath(), "RalmetoTemp");
                Directory.CreateDirectory(folder);
                VideoDetail detail = file.VideoDetail;
                detail.EncodedVideoPath = Path.Combine(folder, file.GetFileNameWithoutExtension() + ".mp4");

                ProcessStartInfo StartInfo = new ProcessStartInfo("FFMPEG\\ffmpeg.exe");
                StartInfo.ErrorDialog = false;
                // Redirecting the output streams requires UseShellExecute to be false.
                StartInfo.UseShellExecute = false;
                StartInfo.RedirectStandardOutput = true;
                StartInfo.RedirectStandardError = true;
                StartInfo.CreateNoWindow = true;
                // The size is truncated to whole pixels. For a 1280x720 target this gives "-y -i
                // "<source>" -s 1280x720 -c:v libx264 -b:v 2000k -minrate 2000k -maxrate 3200k
                // -bufsize 2000k -c:a aac "<output>"", using the bitrates RuleTests expect; the
                // quotes keep paths with spaces intact.
                StartInfo.Arguments = "-y -i \"" + file.FilePath + "\" -s " + (int)detail.DesiredWidth + "x" + (int)detail.DesiredHeight
                    + " -c:v libx264 " + detail.getBitrates() + " -c:a aac \"" + detail.EncodedVideoPath + "\"";

                ffmpegProcess = new Process();
                ffmpegProcess.StartInfo = StartInfo;
                // Without this the Exited event is not raised, and the chain would stop at this
                // file.
                ffmpegProcess.EnableRaisingEvents = true;
                // ffmpeg reports the duration and its progress on the error output.
                ffmpegProcess.ErrorDataReceived += FFmpeg_ErrorDataReceived;
                // Exited arrives on a thread-pool thread. The handler is marshalled to the UI
                // thread because the rest of the chain touches controls and the shared fields.
                ffmpegProcess.Exited += (sender, e) => Dispatcher.BeginInvoke(new Action(() => EncodingFinished(file, (Process)sender)));
                ffmpegProcess.Start();
                // Both redirected streams are read, although standard output is unused, so that
                // neither pipe fills up and stalls ffmpeg.
                ffmpegProcess.BeginErrorReadLine();
                ffmpegProcess.BeginOutputReadLine();
            }
            catch (Exception ex)
            {
                // For example, a missing ffmpeg.exe: the file is marked failed and the batch moves
                // on.
                LoggingUtils.WriteLogToFile("UploadUserControl - StartEncoding exception: " + ex.Message);
                failedFiles.Add(file);
                StartNextFile();
            }
        }

        private void FFmpeg_ErrorDataReceived(object sender, DataReceivedEventArgs line)
        {
            // A null line marks the end of the stream.
            if (line.Data == null)
            {
                return;
            }
            if (line.Data.Contains(ffmpegConstants.NO_SPACE_LEFT))
            {
                noSpaceLeft = true;
            }
            string duration = GetValueAfter(line.Data, ffmpegConstants.DURATION, ffmpegConstants.SEPARATOR);
            if (duration != null)
            {
                // Text that doesn't parse gives -1 (RuleTests check "N/A"), and the > 0 test below
                // then suppresses progress for the whole file.
                durationMillisec = DateUtils.ConvertStringToMillisec(duration);
            }
            string time = GetValueAfter(line.Data, ffmpegConstants.PROGRESS_TIME, ffmpegConstants.SPACE_SEPARATOR);
            if (time != null && durationMillisec > 0)
            {
                // Time and duration are in milliseconds, e.g. 30000 of 120000 gives 25.
                // Multiplying before dividing keeps the fraction.
                int percent = (int)(DateUtils.ConvertStringToMillisec(time) * 100 / durationMillisec);
                Dispatcher.BeginInvoke(new Action(() => FileProgressBar.Percent = percent));
            }
        }

        /// <summary>
        /// The text between key and the next end mark, e.g. "00:01:02.50" out of
        /// "Duration: 00:01:02.50, start: 0.000000"; null when either is missing.
        /// </summary>
        private static string GetValueAfter(string line, string key, string end)
        {
            // If the key is "Duration: " and the end mark ",", the key in the example ends at
            // index 10, and the comma found from there at 21 gives Substring(10, 11).
            int start = line.IndexOf(key);
            if (start < 0)
            {
                return null;
            }
            start += key.Length;
            // The search for the end mark starts after the key, so an end mark earlier in the line
            // is ignored.
            int stop = line.IndexOf(end, start);
            return stop < 0 ? null : line.Substring(start, stop - start);
        }

        private void EncodingFinished(FileToUpload file, Process process)
        {
            // Waits until the error output has been read to its end.
            process.WaitForExit();
            // A reported lack of space fails the file even when ffmpeg exits with code 0.
            if (process.ExitCode != 0 || noSpaceLeft)
            {
                if (noSpaceLeft)
                {
                    DialogHelper.ShowMessageDialog(ffmpegConstants.NO_SPACE_LEFT);
                }
                // In upload mode a failed encode means nothing of this file is uploaded.
                failedFiles.Add(file);
                StartNextFile();
            }
            else if (outputPath != null)
            {
                doneCounter++;
                StartNextFile();
            }
            else
            {
                // The encoded file goes first, then the original if it is kept. Both must be
                // accepted for the file to count as done.
                pendingUploads.Add(file.VideoDetail.EncodedVideoPath);
                if (file.VideoDetail.PreserveOriginal)
                {
                    pendingUploads.Add(file.FilePath);
                }
                UploadNext();
            }
        }

        private void UploadNext()
        {
            // With no path left, the current file is settled; this is the only place an uploaded
            // file is counted.
            if (pendingUploads.Count == 0)
            {
                if (currentFileFailed)
                {
                    failedFiles.Add(files[fileIndex]);
                }
                else
                {
                    doneCounter++;
                }
                StartNextFile();
                return;
            }
            string path = pendingUploads[0];
            // Removed before launching, so the next call, from UploadFinished or the catch below,
            // moves on to the following path.
            pendingUploads.RemoveAt(0);
            FileProgressBar.Type = 0;
            FileProgressBar.Percent = 0;
            try
            {
                // Any exception while launching, including a missing signed-in user, lands in the
                // catch below.
                string token = DataManager.Instance.CurrentUser.ApiToken;
                if (mediaTypeId != null)
                {
                    ServerManager.LaunchUploadToMediaLibraryRequest(token, path, mediaTypeId, mediaAttributes, tags,
                        UploadProgress, UploadFinished, this, out uploadRequestId);
                }
                else
                {
                    ServerManager.LaunchUploadProjectFileRequest(token, path, folderID, description, tags,
                        UploadProgress, UploadFinished, this, out uploadRequestId);
                }
            }
            catch (Exception ex)
            {
                LoggingUtils.WriteLogToFile("UploadUserControl - UploadNext exception: " + ex.Message);
                currentFileFailed = true;
                // The recursion moves on to the remaining paths; the file still ends up in
                // failedFiles.
                UploadNext();
            }
        }

        /// <summary>
        /// Called on the network thread after each block of the file is sent.
        /// </summary>
        private void UploadProgress(long bytesSent, long totalBytes)
        {
            // E.g. 5,000,000 of 20,000,000 bytes gives 25; multiplying by 100 first keeps
            // whole-number precision in long arithmetic.
            int percent = (int)(bytesSent * 100 / totalBytes);
            Dispatcher.BeginInvoke(new Action(() => FileProgressBar.Percent = percent));
        }

        private void UploadFinished(ResponseReceivedEventArgs e)
        {
            // Drops replies to any request other than the latest launched.
            if (e.requestId != uploadRequestId)
            {
                return;
            }
            if (e.isError)
            {
                LoggingUtils.WriteLogToFile("Upload of " + files[fileIndex].FilePath + " failed: " + e.responseObject);
                currentFileFailed = true;
            }
            UploadNext();
        }

        private void ShowResult()
        {
            // Unregisters only if no other control took its place, so closing the window no longer
            // reaches this control.
            if (mainWindow != null && mainWindow.currentUploadUserControl == this)
            {
                mainWindow.currentUploadUserControl = null;
            }
            if (outputPath != null)
            {
                this.Content = new EncodeSuccessScreen(failedFiles, outputPath, doneCounter);
            }
            else
            {
                // Fields of the other upload kind stay unset: NaN folder, null media type.
                this.Content = new UploadSuccessScreen(failedFiles, folderID, description, tags, mediaTypeId, mediaAttributes, doneCounter);
            }
        }

        /// <summary>
        /// Stops a running conversion; MainWindow calls it when the application closes.
        /// </summary>
        public void KillFFmpeg()
        {
            // Only the process of the current or last encode is held, so only that one can be
            // killed.
            if (ffmpegProcess != null && !ffmpegProcess.HasExited)
            {
                ffmpegProcess.Kill();
            }
        }
    }
}
