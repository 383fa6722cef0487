/*
 * Holds shared, mutable integer ids for request completions. None has an initializer, so each
 * reads 0 until some code assigns it.
 */
namespace DorveDex.Constants
{
    class HttpRequestIdConstants
    {
        public static int LoginFinishedId;
        public static int GetMediaLibraryFinishedId;
        public static int CreditsDownloadFinishedId;
        public static int ProjectsDownloadFinishedId;
        public static int FoldersDownloadFinishedId;
        public static int GetPermissionsFinishedId;
    }
}
