/*
 * Sends HTTP requests and returns each answer as a pair of strings: the body and the status code.
 * NopStartup registers WebRequestService as its scoped implementation.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Nop.Plugin.Galnovex.WiserNotify.Services.WebRequests
{
    public interface IWebRequestService
    {
        /// <summary>
        /// By default the content type is application/json, authorization is empty and no extra
        /// headers are given.
        /// </summary>
        public Task<(string response, string statusCode)> PostRequest(string apiEndPoint, string body, string contentType = "application/json", string authorization = "", Dictionary<string, string> headers = null);

        public Task<(string response, string statusCode)> GetRequest(string apiEndPoint, string contentType = "application/json", string authorization = "", Dictionary<string, string> headers = null);
    }
}
