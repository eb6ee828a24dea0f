using System;
using System.Net;

namespace Agent.ControlPanel.Services
{
    /// <summary>
    /// Carries the HTTP status of a failed call alongside its message.
    /// </summary>
    public class HttpApiException : Exception
    {
        public HttpStatusCode StatusCode { get; set; }

        public HttpApiException(HttpStatusCode statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }
    }
}
