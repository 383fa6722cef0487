/*
 * Holds a signed-in session's API token, user id, user name and server URL, and classifies a login
 * reply. IsLoginValid returns either a UserObject built from the reply or a message string, so
 * callers must check the type of the result.
 */
using Newtonsoft.Json.Linq;
using DorveDex.Constants;
using DorveDex.Helpers;

namespace DorveDex.DTO
{
    class UserObject
    {
        private const string JSON_KEY_API_TOKEN = "api_token";
        private const string JSON_KEY_USER_ID = "userid";
        private const string JSON_KEY_STATUS = "status";
        private const string JSON_KEY_LOGIN_FAILED_MESSAGE = "message";

        public string RalmetoUrl { get; set; }
        public string UserName { get; set; }
        public string ApiToken { get; set; }
        public string UserId { get; set; }

        public UserObject() { }

        /// <summary>
        /// Only the token and id come from JSON. RalmetoUrl and UserName stay null until the caller
        /// sets them.
        /// </summary>
        public UserObject(JObject inputObject)
        {
            ApiToken = JsonHelper.GetStringValue(inputObject, JSON_KEY_API_TOKEN);
            UserId = JsonHelper.GetStringValue(inputObject, JSON_KEY_USER_ID);
        }

        /// <summary>
        /// Success is checked first: a reply with api_token and userid counts as a login even if it
        /// also has status and message. A reply with both status and message returns the server's
        /// message. A null reply, or any other shape, returns the InvalidServerResponse text. Keys
        /// whose value is a JSON null or the text "null" count as absent.
        /// </summary>
        public static object IsLoginValid(JObject inputObject)
        {
            if (inputObject != null)
            {
                if (JsonHelper.ContainsKey(inputObject, JSON_KEY_API_TOKEN) && JsonHelper.ContainsKey(inputObject, JSON_KEY_USER_ID))
                {
                    return new UserObject(inputObject);
                }
                else if (JsonHelper.ContainsKey(inputObject, JSON_KEY_STATUS) && JsonHelper.ContainsKey(inputObject, JSON_KEY_LOGIN_FAILED_MESSAGE))
                {
                    return JsonHelper.GetStringValue(inputObject, JSON_KEY_LOGIN_FAILED_MESSAGE);
                }
            }
            return ErrorMessageConstants.InvalidServerResponse;
        }
    }
}
