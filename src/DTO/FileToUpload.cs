/*
 * Describes one file queued for upload, with its size, a video flag and probed video details.
 * Static and instance helpers find a path in a list and derive the file name from a
 * backslash-separated path.
 */
using System.Collections.Generic;

namespace DorveDex.DTO
{
    public class FileToUpload
    {
        public string FilePath { get; set; }
        public double FileSize { get; set; }
        public bool IsVideo { get; set; }
        public VideoDetail VideoDetail { get; set; }

        /// <summary>
        /// Exact match of the full path. A null FilePath in the list throws.
        /// </summary>
        public static bool ContainsFilePath(List<FileToUpload> filelist, string filePath)
        {
            for (int i = 0; i < filelist.Count; i++)
            {
                if (filelist[i].FilePath.Equals(filePath))
                    return true;
            }
            return false;
        }

        public string GetFileName()
        {
            try
            {
                // Only backslashes split, so "C:\clips\a.mp4" yields "a.mp4"; a null FilePath
                // throws and the catch returns "Noname.mp4".
                string[] pieces = FilePath.Split('\\');
                return pieces[pieces.Length - 1];
            }
            catch (System.Exception)
            {
                return "Noname.mp4";
            }
        }

        public string GetFileNameWithoutExtension()
        {
            string name = GetFileName();
            try
            {
                if (!name.Contains(""))
                    return name;
                // With no dot, LastIndexOf gives -1, Substring throws and the catch returns the
                // whole name; "a.b.mp4" becomes "a.b".
                return name.Substring(0, name.LastIndexOf('.'));
            }
            catch (System.Exception)
            {
                return name;
            }
        }
    }
}
