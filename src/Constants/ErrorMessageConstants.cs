/*
 * Collects the user-facing error and warning texts as compile-time constants. UserObject returns
 * InvalidServerResponse when a login reply fits neither the success shape nor the failure shape.
 */
namespace DorveDex.Constants
{
    class ErrorMessageConstants
    {
        public const string InternetConnectionErrorOccurredMessage = "Error";
        public const string SESSION_EXPIRED_MESSAGE = "Session Expired";
        public const string InvalidResponseHandler = "No handler for this call.";
        public const string InvalidServerResponse = "Invalid server response, please try again later.";
        public const string FillUpTheFields = "Please fill out all required fields.";

        public const string NoPermissions = "Sorry, you don't have permission to access this feature.";
    }
}
