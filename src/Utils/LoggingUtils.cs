/*
 * Appends one timestamped line per call to LogFile.txt in a RalmetoTemp folder under the user's
 * temp path, creating the folder first if needed. Any failure, such as a locked file, is
 * swallowed, so logging never throws to the caller.
 */
using System;
using System.IO;

namespace DorveDex.Utils
{
    class LoggingUtils
    {
        public static void WriteLogToFile(string message)
        {
            try
            {
                string tempFolderPath = Path.GetTempPath() + "\\RalmetoTemp\\";

                if (!Directory.Exists(tempFolderPath))
                {
                    Directory.CreateDirectory(tempFolderPath);
                }

                StreamWriter pWriter = new StreamWriter(tempFolderPath + "LogFile.txt", true);
                pWriter.WriteLine(DateTime.Now + " : " + message);
                pWriter.Close();
            }
            catch (Exception)
            {

            }
        }
    }
}
