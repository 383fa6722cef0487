/*
 * Holds the scheme, server paths, HTTP header values and fixed web addresses used to reach the
 * service. The fields are mutable statics rather than constants, so startup code can replace the
 * user's host and rebuild the combined base address.
 */
namespace DorveDex.Constants
{
    class ServerConstants
    {
        public static string BASE_HTTP_PREFIX = "http://";
        public static string BASE_HTTP_USER_URL = "";
        /// <summary>
        /// Field initializers run in textual order, so this joins the two fields above only once,
        /// and later changes to either field do not reach it.
        /// </summary>
        public static string BASE_RALMETO_URL = BASE_HTTP_PREFIX + BASE_HTTP_USER_URL;
        public static string URL_SERVICE_AUTHENTICATION = "/api/ralmeto/get_token";
        public static string URL_SERVICE_GET_MEDIA_LIBRARY_CATEGORIES = "/api/main/select_all";
        public static string URL_SERVICE_UPLOAD_PROJECT_FILES = "/api/ralmeto/put_project_file";
        public static string URL_SERVICE_UPLOAD_TO_MEDIA_LIBRARY = "/api/ralmeto/put_media_library";
        public static string URL_SERVICE_GET_USER_PERMISSIONS = "/api/ralmeto/get_permissions";
        public static string HEADER_CONTENT_ENCODING = "Content-Encoding";
        public static string HEADER_VALUE_GZIP = "gzip";
        public static string HEADER_VALUE_CONTENT_TYPE = "application/x-www-form-urlencoded";
        public static string RALMETO_HELP_URL = "www.videovendor.example/encoding-center/rtve";
        /// <summary>
        /// This is also built from the prefix only once, at initialization.
        /// </summary>
        public static string UPDATE_VERSIONFILE_URL = BASE_HTTP_PREFIX + "localhost:8080/version.txt";
        public static string UPDATE_DOWNLOAD_URL = BASE_HTTP_PREFIX + "www.videovendor.example/downloads/rtve-win/";
        public static string REGISTRATION_URL = "https://www.videovendor.example/rtve-lite-register/register.php";
        public static string REG_KEY = "REG_KEY_PLACEHOLDER";
        public static string AD_URL = "http://www.videovendor.example/ads/ad.php";
    }
}
