/*
 * Defines the integer codes that tell worker types apart, numbered 0 to 6 from sign-in through
 * permissions. Each code must stay unique, since equal values could not be distinguished.
 */
namespace DorveDex.Constants
{
    class WorkerConstants
    {
        public const int EXTRA_SERVICE_HELPER_WORKER_TYPE_SIGNIN = 0;
        public const int EXTRA_SERVICE_HELPER_WORKER_TYPE_MEDIA_LIBRARY_CATEGORIES = 1;
        public const int EXTRA_SERVICE_HELPER_WORKER_TYPE_MEDIA_LIBRARY_CREDITS = 2;
        public const int EXTRA_SERVICE_HELPER_WORKER_TYPE_PROJECT_LIST = 3;
        public const int EXTRA_SERVICE_HELPER_WORKER_TYPE_FOLDER_LIST = 4;

        public const int EXTRA_SERVICE_HELPER_WORKER_TYPE_UPLOAD_FILES = 5;

        public const int EXTRA_SERVICE_HELPER_WORKER_TYPE_GET_PERMISSIONS = 6;
    }
}
