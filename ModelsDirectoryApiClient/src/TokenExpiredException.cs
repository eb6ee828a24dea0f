/*
 * Exception thrown by the HTTP helpers when the API answers 401 Unauthorized.
 */
using System;

namespace _valrevel.ModelsDirectory.Api.Client
{
    public class TokenExpiredException : Exception
    {
        public TokenExpiredException(string message) : base(message)
        {
        }
    }
}
