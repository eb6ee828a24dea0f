using System.Net;
using System.Net.Http;

namespace Agent.ControlPanel.Services
{
    /// <summary>
    /// Builds the HttpClient used for calls to the servers.
    /// </summary>
    public static class HttpClientFactory
    {
        /// <summary>
        /// With a null proxy the client connects without any proxy. The handler is disposed with
        /// the client.
        /// </summary>
        public static HttpClient CreateClient(IWebProxy proxy)
        {
            var handler = new HttpClientHandler
            {
                Proxy = proxy,
                UseProxy = proxy != null,
            };
            return new HttpClient(handler, true);
        }
    }
}
