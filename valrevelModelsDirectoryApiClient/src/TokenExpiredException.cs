/*
 * Exception that holds only a message and adds no state of its own.
 */
using System;

namespace _valrevel.ModelsDirectory.Api.Client {
    public class TokenExpiredException : Exception {
        public TokenExpiredException(string message) : base(message) {
        }
    }
}
