/*
 * Builds the URL-encoded form bodies sent with each server call. Each factory fills a dictionary
 * with the call's section or filter fields, the auth token (credentials for sign-in) and
 * output_format=json. GetPostBodyAsString joins the pairs as key=value, separated by "&". Uploads
 * use the same format, but WebRequestHandler appends it to the URL as a query string while the
 * file travels as the multipart body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using DorveDex.DTO;

namespace DorveDex.Managers.NetworkManager
{
    /// <summary>
    /// Server talks back in Key=Value(& separated) pair when a request is made. This class returns back 
    /// the it in the same format.
    /// </summary>
    class PostDataFactory
    {
        #region PostParameterKeys
        /// <summary>
        /// Sign-in sends the credentials in these two fields; every later factory sends auth_token
        /// instead.
        /// </summary>
        public const string PARAMETER_USERNAME = "connect_un";
        public const string PARAMETER_PASSWORD = "connect_pw";
        /// <summary>
        /// Sent with every request so replies come back as JSON, which DTOFactory parses.
        /// </summary>
        public const string PARAMETER_OUTPUTFORMAT = "output_format";
        public const string VALUE_OUTPUTFORMAT = "json";

        private const string PARAMETER_SECTION = "section";
        private const string VALUE_MEDIA_TYPE = "media_type";

        //Common to all requests after signIn
        public const string PARAMETER_AUTH_TOKEN = "auth_token";

        /// <summary>
        /// Value of "section" that selects the project list; media_type and media_attribute_type
        /// select the other lists.
        /// </summary>
        private const string VALUE_PROJECT_LIST = "project";

        private const string MEDIA_ATTRIBUTE_SECTION = "media_attribute_type";
        private const string PARAMETER_WHERE = "where";
        /// <summary>
        /// The id is appended directly, e.g. id "7" gives where=media_type_idEQ7.
        /// </summary>
        private const string VALUE_WHERE = "media_type_idEQ";
        private const string PARAMETER_ORDERBY = "order_by";
        /// <summary>
        /// Both the credit list and the folder list ask the server to sort by this field.
        /// </summary>
        private const string VALUE_ORDERBY = "sort_order";

        private const string VALUE_SECTION_PROJECT_CATEGORY = "project_category";
        /// <summary>
        /// The same pattern for folders: project "12" gives where=project_idEQ12.
        /// </summary>
        private const string VALUE_SECTION_PROJECT_WHERE = "project_idEQ";

        public const string PARAMETER_FOLDER_ID = "folder_id";
        public const string PARAMETER_DESCRIPTION = "description";
        public const string PARAMETER_MEDIA_TYPE_ID = "media_type_id";
        public const string PARAMETER_TAGS = "tags";
        /// <summary>
        /// Prefix joined with an attribute id, e.g. credits_3.
        /// </summary>
        public const string PARAMETER_CREDITS = "credits_";

        private const string PARAMETER_PUT_PROJECT_FILE = "put_project_file";
        private const string PARAMETER_USER_ID = "user_id";

        #endregion PostParameterKeys

        #region PostBody

        /// <summary>
        /// Build a single "key=value&" pair of post body
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string postDataBuilder(string key, string value)
        {
            // The separator is put before the pair, so key "tags" and value "a b" give
            // "&tags=a+b".
            return ("&" + key + "=" + WebUtility.UrlEncode(value));
        }

        /// <summary>
        /// Will build a complete post body string from the dictionary of key-value pairs.
        /// </summary>
        /// <param name="postParameters"></param>
        /// <returns></returns>
        private static string GetPostBodyAsString(Dictionary<string, string> postParameters)
        {
            // A null dictionary gives an empty body.
            if (postParameters == null)
            {
                return "";
            }
            else
            {
                StringBuilder postBody = new StringBuilder();
                // Keys are written as given; only values are encoded.
                foreach (String key in postParameters.Keys)
                {
                    // Values are URL-encoded, so a "&" or "=" inside a value stays in its pair.
                    postBody.Append(key + "=" + WebUtility.UrlEncode(postParameters[key]) + "&");
                }
                // Drops the trailing "&". This needs at least one pair, and every factory here
                // adds at least three. For example, section=project, auth_token=abc and
                // output_format=json give "section=project&auth_token=abc&output_format=json".
                postBody.Length = postBody.Length - 1;
                return postBody.ToString();
            }
        }
        #endregion PostBody

        #region FactoryMethods
        /// <summary>
        /// This method creates the post body to sign in into Ralmeto.
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        internal static string SignInFactory(string username, string password)
        {
            // The password is URL-encoded like any value, so "p&ss" is sent as "p%26ss".
            Dictionary<string, string> postParameters = new Dictionary<string, string>
            {
                {PARAMETER_USERNAME, username},
                {PARAMETER_PASSWORD, password},
                {PARAMETER_OUTPUTFORMAT, VALUE_OUTPUTFORMAT}
            };

            return GetPostBodyAsString(postParameters);
        }

        /// <summary>
        /// This method creates post body to get list of media library categories.
        /// Accepts a token as input parameter
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        internal static string GetMediaLibraryCategoriesFactory(string token)
        {
            Dictionary<string, string> postParameters = new Dictionary<string, string>
            {
                {PARAMETER_SECTION, VALUE_MEDIA_TYPE},
                {PARAMETER_AUTH_TOKEN, token},
                {PARAMETER_OUTPUTFORMAT, VALUE_OUTPUTFORMAT}
            };

            return GetPostBodyAsString(postParameters);
        }

        internal static string GetProjectListFactory(string token)
        {
            Dictionary<string, string> postParameters = new Dictionary<string, string>
            {
                {PARAMETER_SECTION, VALUE_PROJECT_LIST},
                {PARAMETER_AUTH_TOKEN, token},
                {PARAMETER_OUTPUTFORMAT, VALUE_OUTPUTFORMAT}
            };

            return GetPostBodyAsString(postParameters);
        }

        internal static string GetMediaLibraryCreditsFactory(string token, string id)
        {
            // Credits for one media type: the "where" filter limits the attribute list to the
            // given id, ordered by sort_order.
            Dictionary<string, string> postParameters = new Dictionary<string, string>
            {
                {PARAMETER_SECTION, MEDIA_ATTRIBUTE_SECTION},
                {PARAMETER_WHERE, VALUE_WHERE + id},
                {PARAMETER_ORDERBY, VALUE_ORDERBY},
                {PARAMETER_AUTH_TOKEN, token},
                {PARAMETER_OUTPUTFORMAT, VALUE_OUTPUTFORMAT}
            };

            return GetPostBodyAsString(postParameters);
        }

        internal static string GetProjectFoldersFactory(string token, string id)
        {
            // Folders of one project, filtered by its id and ordered by sort_order.
            Dictionary<string, string> postParameters = new Dictionary<string, string>
            {
                {PARAMETER_SECTION, VALUE_SECTION_PROJECT_CATEGORY},
                {PARAMETER_WHERE, VALUE_SECTION_PROJECT_WHERE + id},
                {PARAMETER_ORDERBY, VALUE_ORDERBY},
                {PARAMETER_AUTH_TOKEN, token},
                {PARAMETER_OUTPUTFORMAT, VALUE_OUTPUTFORMAT}
            };

            return GetPostBodyAsString(postParameters);
        }

        /// <summary>
        /// Builds the query string of a project-file upload; the file's bytes are not part of this
        /// text.
        /// </summary>
        internal static string UploadFilePostDataFactory(string token, string FilePath,
            double folderID, string description, string tags)
        {
            Dictionary<string, string> postParameters = new Dictionary<string, string>();

            postParameters.Add(PARAMETER_AUTH_TOKEN, token);
            // The double becomes text by string concatenation, e.g. 42.0 gives "42".
            postParameters.Add(PARAMETER_FOLDER_ID, "" + folderID);

            // A null or empty description, and likewise tags, is left out rather than sent blank.
            if (!String.IsNullOrEmpty(description))
            {
                postParameters.Add(PARAMETER_DESCRIPTION, description);
            }

            if (!String.IsNullOrEmpty(tags))
            {
                postParameters.Add(PARAMETER_TAGS, tags);
            }

            postParameters.Add(PARAMETER_OUTPUTFORMAT, VALUE_OUTPUTFORMAT);

            return GetPostBodyAsString(postParameters);
        }

        /// <summary>
        /// Fields of a media library upload: each credit goes as "credits_" + the attribute's id,
        /// e.g. credits_3=Jane.
        /// </summary>
        internal static string UploadToMediaLibraryPostDataFactory(string token, string mediaTypeId,
            List<MediaAttributeType> mediaAttributes, string tags)
        {
            Dictionary<string, string> postParameters = new Dictionary<string, string>();

            postParameters.Add(PARAMETER_AUTH_TOKEN, token);
            postParameters.Add(PARAMETER_MEDIA_TYPE_ID, mediaTypeId);

            if (mediaAttributes != null)
            {
                foreach (MediaAttributeType attribute in mediaAttributes)
                {
                    // The indexer is used, not Add, so two attributes with the same id do not
                    // throw; the later value wins.
                    postParameters[PARAMETER_CREDITS + attribute.Id] = attribute.AttributeValue;
                }
            }

            if (!String.IsNullOrEmpty(tags))
            {
                postParameters.Add(PARAMETER_TAGS, tags);
            }

            postParameters.Add(PARAMETER_OUTPUTFORMAT, VALUE_OUTPUTFORMAT);

            return GetPostBodyAsString(postParameters);
        }

        internal static string GetPermissionsFactory(string token, string userId)
        {
            // Asks for the permissions of the given user id, authorised by the token.
            Dictionary<string, string> postParameters = new Dictionary<string, string>
            {
                 {PARAMETER_USER_ID, userId},
                {PARAMETER_AUTH_TOKEN, token},
                {PARAMETER_OUTPUTFORMAT, VALUE_OUTPUTFORMAT}
            };

            return GetPostBodyAsString(postParameters);
        }

        #endregion FactoryMethods
    }
}
