/*
 * Exception that keeps the HTTP status code of a failed response next to its message.
 */
using System;
using System.Net;

namespace _valrevel.ModelsDirectory.Api.Client
{
    public class HttpApiException : Exception
    {
        public HttpStatusCode StatusCode { get; set; }

        public HttpApiException(HttpStatusCode statusCode, string message) : base(message) {
            this.StatusCode = statusCode;
        }
    }
}
