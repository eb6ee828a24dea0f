/*
 * Exception that carries the HTTP status code of a failed API call along with its message.
 */
using System;
using System.Net;

namespace _valrevel.ModelsDirectory.Api.Client
{
    public class HttpApiException : Exception
    {
        public HttpStatusCode StatusCode { get; set; }

        public HttpApiException(HttpStatusCode statusCode, string message)
            : base(message)
        {
            StatusCode = statusCode;
        }
    }
}
