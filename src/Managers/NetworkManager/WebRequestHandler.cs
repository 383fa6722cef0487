using System;
using System.Linq;
using System.Net;
using DorveDex.DTO;
using DorveDex.Constants;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using DorveDex.Helpers;
using DorveDex.Utils;

namespace DorveDex.Managers.NetworkManager
{
    /// <summary>
    /// This is a request handler object, which will be called when a request would be sent to the server 
    /// and will be garbage collected when the asynchronous response would be recieved. Cannot be reused.
    /// </summary>
    class WebRequestHandler
    {
        #region Events
        public event ResponseReceivedEventHandler ResponseReceived;
        #endregion Events

        #region LocalVariables
        /// <summary>
        /// The one args object carries workerType and requestId from the constructor to whichever
        /// callback raises the event.
        /// </summary>
        ResponseReceivedEventArgs args = new ResponseReceivedEventArgs();//Contains the request response.
        string postData = "";
        string url = "";
        UserControl currentUserControl;
        /// <summary>
        /// Set only for an upload: the file then goes as a multipart body and postData as the
        /// query string.
        /// </summary>
        string filePath;
        UploadProgressEventHandler uploadProgress;
        string boundary = "----RalmetoBoundary" + DateTime.Now.Ticks.ToString("x");
        #endregion LocalVariables

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="url"></param>
        /// <param name="postData"></param>
        /// <param name="currentUserControl"></param>
        /// <param name="workerType"></param>
        /// <param name="requestId"></param>
        public WebRequestHandler(string url, string postData, UserControl currentUserControl, int workerType, int requestId,
            string filePath = null, UploadProgressEventHandler uploadProgress = null)
        {
            this.filePath = filePath;
            this.uploadProgress = uploadProgress;
            this.postData = postData;
            this.url = url;
            this.currentUserControl = currentUserControl;
            args.workerType = workerType;
            args.requestId = requestId;
        }

        #region AsyncWebRequest
        /// <summary>
        /// Request open connection to the server, fires the call back to start the network call 
        /// for accepting the request stream.
        /// </summary>
        public void sendPostData()
        {
            try
            {
                // Always a POST. The request is passed as async state because NetworkConnection
                // casts AsyncState back to HttpWebRequest.
                HttpWebRequest request = filePath == null ? NetworkConnection.getWebRequestForPost(url, false)
                    : NetworkConnection.getWebRequestForUpload(url + "?" + postData, filePath, boundary);
                request.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), request);
            }
            catch (Exception e)
            {
                LoggingUtils.WriteLogToFile("Exception in WebRequestHandler.sendPostData: " + e.Message);
                // This path runs synchronously on the calling thread, before sendPostData returns.
                args.isConnectionError = true;
                args.isError = true;
                args.responseObject = e.Message;
                OnResponseReceived(args);
            }
        }
        #endregion AsyncWebRequest

        #region AsyncWebResponse
        /// <summary>
        /// Start Request call back after the post is accepted. Sends the request to the network stream 
        /// and fires the getResponse call back which will execute after response is recieved.
        /// </summary>
        /// <param name="asynchronousResult"></param>
        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = filePath == null ? NetworkConnection.getWebRequestStreamCallback(asynchronousResult, postData)
                    : NetworkConnection.getUploadStreamCallback(asynchronousResult, filePath, boundary, uploadProgress);
                request.BeginGetResponse(new AsyncCallback(GetResponseCallback), request);
            }
            catch (Exception e)
            {
                LoggingUtils.WriteLogToFile("Exception in WebRequestHandler.GetRequestStreamCallback: " + e.Message);
                OnConnectionError(e);
            }
        }

        /// <summary>
        /// Reports a request that could not reach the server, with the exception's message.
        /// </summary>
        private void OnConnectionError(Exception e)
        {
            args.isConnectionError = true;
            args.isError = true;
            args.responseObject = "Cannot connect to the Ralmeto server. (Message: " + e.Message + ")";
            OnResponseReceived(args);
        }

        /// <summary>
        /// This call back method will be called after the server call has been done. Will handle extracting 
        /// the string. Sets it accordingly in the outgoing local variable. Subevents the eventhandler and 
        /// provides the string or error depending on the state of information recieved.
        /// </summary>
        /// <param name="asynchronousResult"></param>
        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            //Extract data here from network stream and set in local variable
            String responseReceived;
            try
            {
                responseReceived = NetworkConnection.getResponseCallback(asynchronousResult);
            }
            catch (Exception e)
            {
                OnConnectionError(e);
                return;
            }
            // Null leaves responseObject unset, which OnResponseReceived turns into "Session
            // Expired".
            if (responseReceived != null)
            {
                args.isError = false;
                args.responseObject = responseReceived;
            }
            OnResponseReceived(args);
        }

        /// <summary>
        /// Creates the model of response expected by the calling class and fires an event in main thread.
        /// </summary>
        /// <param name="e"></param>
        public void OnResponseReceived(ResponseReceivedEventArgs e)
        {
            // With no subscriber nothing is dispatched and the response is dropped.
            if (ResponseReceived != null)
            {
                // This handler's own args keep workerType and requestId.
                if (e == null || e.responseObject == null)
                {
                    e = args;
                    e.isConnectionError = true;
                    e.isError = true;
                    e.responseObject = ErrorMessageConstants.SESSION_EXPIRED_MESSAGE;
                }
                else if (!e.isError)
                {
                    // Only non-error args are converted. Errors reach the handler with the message
                    // string as responseObject.
                    e = DTOFactory.createObjectFromString(e);
                }
                runinuithread(e);
            }
        }
        #endregion AsyncWebResponse

        private void runinuithread(ResponseReceivedEventArgs e)
        {
            // Dispatcher.Invoke is synchronous, so the network callback thread waits until the UI
            // handler returns. On the UI thread itself the handler runs inline. currentUserControl
            // must not be null.
            currentUserControl.Dispatcher.Invoke(ResponseReceived,e);
        }
    }

    /// <summary>
    /// Network call response
    /// </summary>
    public class ResponseReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Is error
        /// </summary>
        public bool isError { get; set; }

        /// <summary>
        /// is network error
        /// </summary>
        public bool isConnectionError { get; set; }

        /// <summary>
        /// Response as object. Can be casted to list of items or item as appropriate.
        /// </summary>
        public object responseObject { get; set; }

        /// <summary>
        /// Type of worker
        /// </summary>
        public int workerType { get; set; }
        public int requestId { get; set; }
    }
}
