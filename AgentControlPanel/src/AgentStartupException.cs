/*
 * Exception type carrying a message and, through its second constructor, the exception that caused
 * it.
 */
using System;

namespace Agent.ControlPanel
{
    public class AgentStartupException : Exception
    {
        public AgentStartupException(string message)
            : base(message)
        {
        }

        public AgentStartupException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
