/*
 * Sends HTTP POST and GET requests through the WebRequest API and returns a tuple of response body
 * and error message. Exceptions raised while building, sending or reading a request are caught,
 * written to the error log, and their message returned as the second item. For HTTP error statuses
 * the body the server sent back is also read and appended to the logged error text. When the
 * EnableLogs setting is on, each call also writes an information entry describing the request and
 * its outcome.
 */
using Nop.Plugin.Galnovex.WiserNotify;
using Nop.Services.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Nop.Plugin.Galnovex.WiserNotify.Services.WebRequests
{
    public class WebRequestService : IWebRequestService
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Only EnableLogs is read, after each request, to decide whether the information log entry
        /// is written.
        /// </summary>
        private readonly WiserNotifySettings _wiserNotifySettings;

        public WebRequestService(ILogger logger, WiserNotifySettings wiserNotifySettings)
        {
            _logger = logger;
            _wiserNotifySettings = wiserNotifySettings;
        }

        /// <summary>
        /// Returns (body, error): on success the error is empty; on failure the body is empty,
        /// because response is assigned only after the last read succeeds. Headers are applied in
        /// order: authorization first, then the dictionary, so a dictionary key "Authorization"
        /// replaces the authorization argument. Null, empty or whitespace authorization and
        /// contentType are skipped.
        /// </summary>
        public async Task<(string, string)> PostRequest(string apiEndPoint, string body, string contentType = "application/json", string authorization = "", Dictionary<string,string> headers =null)
        {
            string response = string.Empty;
            string errorMessage = string.Empty;

            try
            {
                var request = WebRequest.Create(apiEndPoint);
                request.Method = "POST";

                if (!string.IsNullOrWhiteSpace(authorization))
                {
                    request.Headers["Authorization"] = authorization;
                }
                if (headers != null && headers.Count > 0)
                {
                    foreach (var item in headers)
                    {
                        request.Headers[item.Key]= item.Value;
                    }
                }
                if (!string.IsNullOrWhiteSpace(contentType))
                {
                    request.ContentType = contentType;
                }

                // int.MaxValue milliseconds is about 24.8 days, so the synchronous GetResponse
                // call waits practically without limit.
                request.Timeout = int.MaxValue;

                // A null, empty or whitespace body sends no request stream at all. The writer is
                // disposed before GetResponse, so the body is fully written before the response is
                // requested.
                if (!string.IsNullOrWhiteSpace(body))
                {
                    using (StreamWriter requestWriter = new StreamWriter(request.GetRequestStream()))
                    {
                        requestWriter.Write(body);
                    }
                }

                var httpResponse = request.GetResponse();
                // The body is decoded as UTF-8 whatever charset the server declares.
                using (StreamReader responseStreamReader = new StreamReader(httpResponse.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    response = responseStreamReader.ReadToEnd();
                }

            }
            catch (WebException wex)
            {
                // ProtocolError means the server answered with a non-success status, so
                // wex.Response carries the server's body. That body is read only into the log
                // message and is never returned.
                if (wex.Status == WebExceptionStatus.ProtocolError)
                {
                    var httpResponse = wex.Response;
                    string result = string.Empty;
                    using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        result = streamReader.ReadToEnd();
                    }

                    await _logger.ErrorAsync(wex.Message + ", - " + result, wex);
                }
                else
                {
                    await _logger.ErrorAsync(wex.Message, wex);
                }
                // The caller gets only the exception message, not the server body logged above.
                errorMessage = wex.Message;

            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync(ex.Message, ex);
                errorMessage = ex.Message;
            }

            // Reached after success or after a caught failure, so the entry shows either the
            // response or the error message. It includes the full request body.
            if (_wiserNotifySettings.EnableLogs)
                await _logger.InformationAsync($"WiserNotify API \n Method Type: POST\n Request Body: {body} \n Response: {response}\n Error Message: {errorMessage}");

            return (response, errorMessage);

        }

        /// <summary>
        /// Same contract as PostRequest but sends no body. ContentType is assigned even when blank,
        /// and the log entry records the endpoint instead of a body.
        /// </summary>
        public async Task<(string, string)> GetRequest(string apiEndPoint, string contentType = "application/json", string authorization = "" , Dictionary<string, string> headers =null)
        {
            string response = string.Empty;
            string errorMessage = string.Empty;

            try
            {
                var request = WebRequest.Create(apiEndPoint);
                request.Method = "GET";
                request.Timeout = int.MaxValue;

                if (!string.IsNullOrWhiteSpace(authorization))
                {
                    request.Headers["Authorization"] = authorization;
                }
                if (headers != null && headers.Count > 0)
                {
                    foreach (var item in headers)
                    {
                        request.Headers[item.Key] = item.Value;
                    }
                }
                request.ContentType = contentType;

                var httpResponse = request.GetResponse();
                using (StreamReader responseStreamReader = new StreamReader(httpResponse.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    response = responseStreamReader.ReadToEnd();
                }
    
            }
            catch (WebException wex)
            {
                if (wex.Status == WebExceptionStatus.ProtocolError)
                {
                    var httpResponse = wex.Response;
                    string result = string.Empty;
                    using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        result = streamReader.ReadToEnd();
                    }
                    await _logger.ErrorAsync(wex.Message+ ", - " + result, wex);
    
                }
                else
                {
                    await _logger.ErrorAsync(wex.Message, wex);
                }
                errorMessage = wex.Message;

            }
            catch (Exception ex)
            {
                await _logger.ErrorAsync(ex.Message, ex);
                errorMessage = ex.Message;
            }

            finally
            {
                // Because this runs in finally, the entry is still attempted when code inside a
                // catch block throws; that exception then propagates after the entry is written.
                if (_wiserNotifySettings.EnableLogs)
                    await _logger.InformationAsync($"WiserNotify API:\n Method Type: Get \n End Point: {apiEndPoint} \n  Response Body: {response} \n Error Message: {errorMessage}");             
            }
            
            return (response, errorMessage);
        }
    }
}
