/*
 * Starts each kind of server call. Each Launch method draws a request id, builds the body with
 * PostDataFactory and hands the URL, body, worker type and optional file to a new
 * WebRequestHandler through LaunchRequest. The id comes back through the out parameter and again
 * in ResponseReceivedEventArgs, where the worker type also tells DTOFactory how to parse the
 * reply. The handler works asynchronously, so each Launch method returns before the reply arrives.
 * CheckForBratebexUpdates, by contrast, blocks while it downloads a version string.
 */
using System;
using System.Collections.Generic;
using DorveDex.Constants;
using DorveDex.DTO;
using System.Windows.Controls;
using System.Net;

namespace DorveDex.Managers.NetworkManager
{
    /// <summary>
    /// Initialises request handler objects for each network call.
    /// </summary>
    class ServerManager
    {
        /// <summary>
        /// One shared generator serves all calls; ids are random non-negative ints, so two requests
        /// can in rare cases get the same id.
        /// </summary>
        public static Random RequestIdGenerator = new Random();

        #region Requests
        /// <summary>
        /// Initiates a request
        /// </summary>
        private static void LaunchRequest(string url, string postData, UserControl currentUserControl,
            ResponseReceivedEventHandler ResponseReceived, int workertype, int requestId,
            string filePath = null, UploadProgressEventHandler UploadProgress = null)
        {
            //Create Worker
            WebRequestHandler worker = new WebRequestHandler(url, postData, currentUserControl, workertype, requestId, filePath, UploadProgress);
            // Subscribed before sending because sendPostData reports an immediate failure
            // synchronously, and the handler raises its event only when a listener is attached.
            worker.ResponseReceived += ResponseReceived;
            worker.sendPostData();
        }


        /// <summary>
        /// Sign-in needs no token; the credentials travel in the body.
        /// </summary>
        public static void LaunchSignInRequest(String username, String password, ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            RequestID = RequestIdGenerator.Next();
            LaunchRequest(ServerConstants.BASE_RALMETO_URL + ServerConstants.URL_SERVICE_AUTHENTICATION,
                PostDataFactory.SignInFactory(username, password), currentUserControl, ResponseReceived, WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_SIGNIN, RequestID);
        }

        public static void LaunchMediaLibraryCategoriesRequest(string token, ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            RequestID = RequestIdGenerator.Next();
            LaunchRequest(ServerConstants.BASE_RALMETO_URL + ServerConstants.URL_SERVICE_GET_MEDIA_LIBRARY_CATEGORIES,
                PostDataFactory.GetMediaLibraryCategoriesFactory(token), currentUserControl, ResponseReceived, WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_MEDIA_LIBRARY_CATEGORIES, RequestID);
        }

        public static void LaunchMediaLibraryCreditListRequest(string token, string CategoryId, ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            RequestID = RequestIdGenerator.Next();
            // The credit, project and folder lists share the categories endpoint. The "section"
            // field in the body picks the list, and the worker type picks the parser.
            LaunchRequest(ServerConstants.BASE_RALMETO_URL + ServerConstants.URL_SERVICE_GET_MEDIA_LIBRARY_CATEGORIES,
                PostDataFactory.GetMediaLibraryCreditsFactory(token, CategoryId), currentUserControl, ResponseReceived, WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_MEDIA_LIBRARY_CREDITS, RequestID);
        }

        public static void LaunchProjectListRequest(string token, ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            RequestID = RequestIdGenerator.Next();
            LaunchRequest(ServerConstants.BASE_RALMETO_URL + ServerConstants.URL_SERVICE_GET_MEDIA_LIBRARY_CATEGORIES,
                PostDataFactory.GetProjectListFactory(token), currentUserControl, ResponseReceived, WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_PROJECT_LIST, RequestID);
        }

        public static void LaunchProjectFolderListRequest(string token, string ProjectId, ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            RequestID = RequestIdGenerator.Next();
            LaunchRequest(ServerConstants.BASE_RALMETO_URL + ServerConstants.URL_SERVICE_GET_MEDIA_LIBRARY_CATEGORIES,
                PostDataFactory.GetProjectFoldersFactory(token, ProjectId), currentUserControl, ResponseReceived, WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_FOLDER_LIST, RequestID);
        }

        public static void GetUserPermissionsRequest(string token, string UserID , ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            RequestID = RequestIdGenerator.Next();
            LaunchRequest(ServerConstants.BASE_RALMETO_URL + ServerConstants.URL_SERVICE_GET_USER_PERMISSIONS,
            PostDataFactory.GetPermissionsFactory(token, UserID), currentUserControl, ResponseReceived, WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_GET_PERMISSIONS, RequestID);
        }

        /// <summary>
        /// Sends the file into a project folder. The fields go as the query string and the file as
        /// the multipart part "file"; tags are joined with commas.
        /// </summary>
        public static void LaunchUploadProjectFileRequest(string token, string filePath, double folderID, string description, List<string> tags,
            UploadProgressEventHandler UploadProgress, ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            // Tags are joined before encoding, e.g. ["sea","sky"] becomes "sea,sky" and is sent as
            // tags=sea%2Csky; a null or empty list leaves tags out.
            RequestID = RequestIdGenerator.Next();
            LaunchRequest(ServerConstants.BASE_RALMETO_URL + ServerConstants.URL_SERVICE_UPLOAD_PROJECT_FILES,
                PostDataFactory.UploadFilePostDataFactory(token, filePath, folderID, description, tags == null ? null : String.Join(",", tags)),
                currentUserControl, ResponseReceived, WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_UPLOAD_FILES, RequestID, filePath, UploadProgress);
        }

        public static void LaunchUploadToMediaLibraryRequest(string token, string filePath, string mediaTypeId, List<MediaAttributeType> mediaAttributes, List<string> tags,
            UploadProgressEventHandler UploadProgress, ResponseReceivedEventHandler ResponseReceived, UserControl currentUserControl, out int RequestID)
        {
            // Uses the same worker type as project uploads, so its reply is parsed as a folder
            // list too.
            RequestID = RequestIdGenerator.Next();
            LaunchRequest(ServerConstants.BASE_RALMETO_URL + ServerConstants.URL_SERVICE_UPLOAD_TO_MEDIA_LIBRARY,
                PostDataFactory.UploadToMediaLibraryPostDataFactory(token, mediaTypeId, mediaAttributes, tags == null ? null : String.Join(",", tags)),
                currentUserControl, ResponseReceived, WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_UPLOAD_FILES, RequestID, filePath, UploadProgress);
        }
        #endregion Requests

        #region Updates

        public static bool CheckForBratebexUpdates()
        {
            try
            {
                WebClient webclient = new WebClient();
                string str = webclient.DownloadString(ServerConstants.UPDATE_VERSIONFILE_URL);
                Version actual_version = new Version(str);
                Version own_version = new Version("2.0.0.2");
                if (actual_version > own_version)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion Updates
    }

    #region Delegates
    /// <summary>
    /// Handlers receive the args on the dispatcher thread of the requesting control.
    /// </summary>
    public delegate void ResponseReceivedEventHandler(ResponseReceivedEventArgs e);
    /// <summary>
    /// Called after each block of up to 81920 bytes, on the request's callback thread, not the UI
    /// thread. A 200000-byte file reports 81920, 163840 and 200000, each with a total of 200000.
    /// </summary>
    public delegate void UploadProgressEventHandler(long bytesSent, long totalBytes);
    #endregion Delegates
}
