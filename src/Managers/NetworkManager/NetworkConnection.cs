using System;
using System.Text;
using System.Net;
using DorveDex.Constants;
using System.IO.Compression;
using System.IO;
using DorveDex.Utils;

namespace DorveDex.Managers.NetworkManager
{
    class NetworkConnection
    {
        #region WebConnection
        /// <summary>
        /// Get the webrequest object for specified url, set the request type and content type.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="isGet"></param>
        /// <returns></returns>
        public static HttpWebRequest getWebRequestForPost(string url, bool isGet)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.ProtocolVersion = Version.Parse("1.1");
            if (!isGet)
            {
                request.Method = "POST";
                request.ContentType = ServerConstants.HEADER_VALUE_CONTENT_TYPE;
            }
            else
            {
                request.Method = "GET";
            }
            return request;
        }

        /// <summary>
        /// On start of asynchronous request, attaches the postdata to the request. Prepares it 
        /// to send to the network.
        /// </summary>
        /// <param name="asynchronousResult"></param>
        /// <param name="postData"></param>
        /// <returns></returns>
        public static HttpWebRequest getWebRequestStreamCallback(IAsyncResult asynchronousResult, string postData)
        {
            try
            {
                // AsyncState must be the HttpWebRequest passed as state to BeginGetRequestStream,
                // as WebRequestHandler does.
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                Stream postStream = request.EndGetRequestStream(asynchronousResult);
                // The body is sent as UTF-8. The stream must be closed before BeginGetResponse, or
                // the request is never completed.
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                postStream.Write(byteArray, 0, byteArray.Length);
                postStream.Close();
                return request;
            }
            catch (Exception e)
            {
                LoggingUtils.WriteLogToFile("Exception in NetworkConnection.getWebRequestStreamCallback: " + e.Message);
                // Rethrown so WebRequestHandler reports the error to its subscriber.
                throw e;
            }
        }

        /// <summary>
        /// A POST whose body is one multipart/form-data part named "file". The body is streamed
        /// rather than buffered, so its length is set up front.
        /// </summary>
        public static HttpWebRequest getWebRequestForUpload(string url, string filePath, string boundary)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.ProtocolVersion = Version.Parse("1.1");
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.AllowWriteStreamBuffering = false;
            request.ContentLength = getMultipartHeader(filePath, boundary).Length + new FileInfo(filePath).Length
                + getMultipartFooter(boundary).Length;
            return request;
        }

        /// <summary>
        /// Writes the multipart body: the part header, the file in blocks (reporting the bytes
        /// sent after each), then the closing boundary.
        /// </summary>
        public static HttpWebRequest getUploadStreamCallback(IAsyncResult asynchronousResult, string filePath, string boundary,
            UploadProgressEventHandler uploadProgress)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                using (Stream postStream = request.EndGetRequestStream(asynchronousResult))
                using (FileStream fileStream = File.OpenRead(filePath))
                {
                    byte[] header = getMultipartHeader(filePath, boundary);
                    postStream.Write(header, 0, header.Length);
                    byte[] buffer = new byte[81920];
                    long bytesSent = 0;
                    int read;
                    while ((read = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        postStream.Write(buffer, 0, read);
                        bytesSent += read;
                        if (uploadProgress != null)
                        {
                            uploadProgress(bytesSent, fileStream.Length);
                        }
                    }
                    byte[] footer = getMultipartFooter(boundary);
                    postStream.Write(footer, 0, footer.Length);
                }
                return request;
            }
            catch (Exception e)
            {
                LoggingUtils.WriteLogToFile("Exception in NetworkConnection.getUploadStreamCallback: " + e.Message);
                throw;
            }
        }

        private static byte[] getMultipartHeader(string filePath, string boundary)
        {
            return Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\""
                + Path.GetFileName(filePath) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
        }

        private static byte[] getMultipartFooter(string boundary)
        {
            return Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
        }

        /// <summary>
        /// Once the asynchronous response is recieved. This fucntion will be called which extracts the 
        /// content of the response as a string and returns it back. The result needs to be parsed ahead 
        /// as per the call which has been made.
        /// </summary>
        /// <param name="asynchronousResult"></param>
        /// <returns></returns>
        public static string getResponseCallback(IAsyncResult asynchronousResult)
        {
            // Failures are rethrown so WebRequestHandler reports them as errors. Null is returned
            // only when no reader was created.
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
                StreamReader streamReader = null;
                try
                {
                    if (isGzipped(response))
                    {
                        var dataStream = new GZipStream(response.GetResponseStream(), CompressionMode.Decompress);
                        if (dataStream.CanTimeout)
                        {
                            // 40000 ms is 40 seconds. It is applied only on the gzip path, and
                            // only when the stream supports timeouts.
                            dataStream.ReadTimeout = 40000;
                        }
                        streamReader = new StreamReader(dataStream);
                        return streamReader.ReadToEnd();
                    }
                    else
                    {
                        Stream dataStream = response.GetResponseStream();
                        streamReader = new StreamReader(dataStream);
                    }
                }
                catch (Exception)
                {
                    // If gzip decoding fails, the response stream is read again without decoding.
                    Stream plainStream = response.GetResponseStream();
                    streamReader = new StreamReader(plainStream);
                }
                if (streamReader != null)
                {
                    return streamReader.ReadToEnd();
                }
                return null;
            }
            catch (Exception e)
            {
                LoggingUtils.WriteLogToFile("Exception in NetworkConnection.getResponseCallback: " + e.Message);
                throw;
            }
        }

        /// <summary>
        /// identical with the above but returns a stream to the server response instead of reading it
        /// </summary>
        /// <param name="asynchronousResult"></param>
        /// <returns></returns>
        public static Object getResponseStream(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult);
                try
                {
                    if (isGzipped(response))
                    {
                        var dataStream = new GZipStream(response.GetResponseStream(), CompressionMode.Decompress);
                        if (dataStream.CanTimeout)
                        {
                            dataStream.ReadTimeout = 40000;
                        }
                        return new StreamReader(dataStream);
                    }
                    else
                    {
                        return response.GetResponseStream();
                    }
                }
                catch (Exception)
                {
                    return response.GetResponseStream();
                }
            }
            catch (Exception e)
            {
                LoggingUtils.WriteLogToFile("Exception in NetworkConnection.getResponseStream: " + e.Message);
                return e.Message;
            }
        }

        /// <summary>
        /// The header name and value are compared with string.Equals, which is exact and
        /// case-sensitive. The value must equal the gzip constant exactly.
        /// </summary>
        private static Boolean isGzipped(HttpWebResponse response)
        {
            if (response != null && response.Headers != null && response.Headers.AllKeys != null && response.Headers.AllKeys.Length > 0)
            {
                for (int i = 0; i < response.Headers.AllKeys.Length; i++)
                {
                    if (response.Headers.AllKeys[i].Equals(ServerConstants.HEADER_CONTENT_ENCODING))
                    {
                        if (response.Headers[ServerConstants.HEADER_CONTENT_ENCODING].Equals(ServerConstants.HEADER_VALUE_GZIP))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion WebConnection
    }
}
