/*
 * Exception signalling that a checksum did not match, with the usual constructor set: message,
 * message plus inner exception, and a protected one that rebuilds the exception from serialized
 * data.
 */
using System;
using System.Runtime.Serialization;

namespace Agent.AutoUpdater
{
    public class ChecksumDoesNotMatchException : Exception
    {
        private const string DefaultMessage = "Checksums does not match";

        /// <summary>
        /// Chains to the message overload so a bare throw still carries the default text.
        /// </summary>
        public ChecksumDoesNotMatchException() : this(DefaultMessage)
        {
        }

        public ChecksumDoesNotMatchException(string message) : base(message)
        {
        }

        public ChecksumDoesNotMatchException(string message, Exception innerException) 
            : base(message, innerException)
        {
        }

        protected ChecksumDoesNotMatchException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
        }
    }
}
