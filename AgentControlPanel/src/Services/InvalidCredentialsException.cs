/*
 * Exception that only carries a caller-supplied message, passed straight to the base Exception.
 */
using System;

namespace Agent.ControlPanel.Services
{

    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message) : base(message)
        {
        }
    }
}
