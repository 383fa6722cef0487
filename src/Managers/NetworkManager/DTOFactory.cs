/*
 * Turns the raw JSON text of a finished request into typed results, chosen by the request's worker
 * type. For most types, IsRequestFailed first parses the text and takes its "root" object. It then
 * either marks the args as failed or replaces responseObject with that object, which the case
 * casts and hands to a DTO builder. The same args object is changed and returned, so it keeps its
 * requestId and workerType, except for unknown types.
 */
using System.Linq;
using DorveDex.Constants;
using DorveDex.DTO;
using Newtonsoft.Json.Linq;
using DorveDex.Helpers;

namespace DorveDex.Managers.NetworkManager
{
    /// <summary>
    /// Network response contains data enclosed within "root" element in most cases. This "root" element 
    /// has to be decapsulated before being deserialized into DTOs. Otherwise all the keys/values of 
    /// DTOs will be "null" in the DTO itself. Hence response has to be remodeled 
    /// and a subEvent of Response recieved is raised back from this class.
    /// </summary>
    class DTOFactory
    {
        #region JsonKeys
        /// <summary>
        /// A root holding both "status" and "message" counts as a failed request, whatever the
        /// status value is.
        /// </summary>
        private const string JSON_KEY_STATUS = "status";
        private const string JSON_KEY_LOGIN_FAILED_MESSAGE = "message";
        private const string JSON_KEY_ROOT = "root";
        private const string JSON_KEY_MEDIA_TYPE = "media_type";
        private const string JSON_KEY_ATTRIBUTE_MEDIA_TYPE = "media_attribute_type";
        private const string JSON_KEY_PROJECTS = "project";
        private const string JSON_KEY_PROJECT_CATEGORY = "project_category";
        #endregion JsonKeys

        #region CreateResponse
        /// <summary>
        /// This function returns a subEvent class of ResponseReceived which has the extracted subset
        /// of response which needs to be parsed.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static ResponseReceivedEventArgs createObjectFromString(ResponseReceivedEventArgs e)
        {
            // An upload's reply is parsed the same way as a folder list.
            switch (e.workerType)
            {
                case WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_SIGNIN:
                    // Must run before the cast in the else branch: it swaps the response text for
                    // the root JObject, or for an error message on failure.
                    if (IsRequestFailed(e))
                    {
                        return e;
                    }
                    else
                    {
                        e.responseObject
                         = new UserObject((JObject)e.responseObject);
                        return e;
                    }

                case WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_MEDIA_LIBRARY_CATEGORIES:
                    if (IsRequestFailed(e))
                    {
                        return e;
                    }
                    else
                    {
                        JObject objectVal = (JObject)e.responseObject;
                        // Reads the "media_type" array inside the root, e.g.
                        // {"root":{"media_type":[...]}}.
                        e.responseObject = MediaLibraryCategory.getMediaLibraryFromArray(JsonHelper.GetJsonArray(objectVal, JSON_KEY_MEDIA_TYPE));
                        return e;
                    }

                case WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_MEDIA_LIBRARY_CREDITS:
                    if (IsRequestFailed(e))
                    {
                        return e;
                    }
                    else
                    {
                        JObject objectVal = (JObject)e.responseObject;
                        e.responseObject = MediaAttributeType.getMediaAttributeTypeFromArray(JsonHelper.GetJsonArray(objectVal, JSON_KEY_ATTRIBUTE_MEDIA_TYPE));
                        return e;
                    }

                case WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_PROJECT_LIST:
                    if (IsRequestFailed(e))
                    {
                        return e;
                    }
                    else
                    {
                        JObject objectVal = (JObject)e.responseObject;
                        e.responseObject = Project.getProjectsFromArray(JsonHelper.GetJsonArray(objectVal, JSON_KEY_PROJECTS));
                        return e;
                    }

                case WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_FOLDER_LIST:
                    if (IsRequestFailed(e))
                    {
                        return e;
                    }
                    else
                    {
                        JObject objectVal = (JObject)e.responseObject;

                        e.responseObject = Folder.getFoldersFromArray(JsonHelper.GetJsonArray(objectVal, JSON_KEY_PROJECT_CATEGORY));
                        return e;
                    }

                case WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_UPLOAD_FILES:
                    if (IsRequestFailed(e))
                    {
                        return e;
                    }
                    else
                    {
                        JObject objectVal = (JObject)e.responseObject;

                        // Upload replies are read from "project_category" as a folder list, for
                        // both upload calls in ServerManager, which share this worker type.
                        e.responseObject = Folder.getFoldersFromArray(JsonHelper.GetJsonArray(objectVal, JSON_KEY_PROJECT_CATEGORY));
                        return e;
                    }

                case WorkerConstants.EXTRA_SERVICE_HELPER_WORKER_TYPE_GET_PERMISSIONS:
                    // Permissions skip the failure check: whatever getRootElement returns for the
                    // raw text, including null, goes straight to the builder, and isError is left
                    // unchanged.
                    e.responseObject = Permissions.GetPermissionByServerResponse (getRootElement(e.responseObject));
                    return e;

                default:
                    // Unknown types get a fresh args object, so workerType and requestId fall back
                    // to 0 rather than the caller's values.
                    e = new ResponseReceivedEventArgs();
                    e.isError = true;
                    e.responseObject = ErrorMessageConstants.InvalidResponseHandler;
                    return e;
            }

        }

        /// <summary>
        /// Decides failure from the root object and rewrites e in place. It must run once per
        /// response: a second call would see a JObject instead of text and report a connection
        /// error.
        /// </summary>
        private static bool IsRequestFailed(ResponseReceivedEventArgs e)
        {
            JObject element = getRootElement(e.responseObject);
            // A missing root, or a response that is not a string, is reported as a connection
            // error, with responseObject left as it was.
            if (element == null)
            {
                e.isError = true;
                e.isConnectionError = true;
                return true;
            }
            if (JsonHelper.ContainsKey(element, JSON_KEY_STATUS) && JsonHelper.ContainsKey(element, JSON_KEY_LOGIN_FAILED_MESSAGE))
            {
                e.isError = true;
                // The text shown to the caller is the "message" value.
                e.responseObject = JsonHelper.GetStringValue(element, JSON_KEY_LOGIN_FAILED_MESSAGE);
                return true;
            }
            e.isError = false;
            e.responseObject = element;
            return false;
        }


        /// <summary>
        /// Extracts the JObject of response which needs to be subEvented.
        /// </summary>
        /// <param name="inputJson"></param>
        /// <returns></returns>
        public static JObject getRootElement(object inputJson)
        {
            // Only raw response text is parsed; an already converted object, or null, yields null.
            if (inputJson is string)
            {
                JObject mainObj = JsonHelper.CreateJObjectFromString((string)inputJson);
                return JsonHelper.GetJsonObject(mainObj, JSON_KEY_ROOT);
            }
            return null;
        }
        #endregion CreateResponse
    }
}
