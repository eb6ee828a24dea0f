/*
 * Exception that records which config URL could not be read. The two-argument constructor builds a
 * standard message and wraps the underlying failure. The serialization constructor restores only
 * the base exception state.
 */
using System;
using System.Runtime.Serialization;

namespace Agent.AutoUpdater
{
    public class AutoUpdateConfigFileException : Exception
    {
        public string ConfigUrl { get; set; }

        /// <summary>
        /// ConfigUrl is not read back from the serialization info here, so it stays null after
        /// deserialization.
        /// </summary>
        public AutoUpdateConfigFileException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public AutoUpdateConfigFileException(string configUrl, Exception innerException) : this(
            $"Failed to read the config file at: {configUrl}. Make sure that the config file is present and has a valid format.",
            configUrl, innerException)
        {
            ConfigUrl = configUrl;
        }

        public AutoUpdateConfigFileException(string message, string configUrl, Exception innerException) : base(message, innerException)
        {
            ConfigUrl = configUrl;
        }
    }
}
