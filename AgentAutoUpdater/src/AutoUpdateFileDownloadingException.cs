/*
 * Exception that carries the source URL and target path of a failed download. The three-argument
 * constructor formats a default message from both and chains to the constructor that stores them
 * next to the inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Agent.AutoUpdater
{
    public class AutoUpdateFileDownloadingException : Exception
    {
        public string Url { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// Url and Path are not restored from the serialization info, so they stay null after
        /// deserialization.
        /// </summary>
        public AutoUpdateFileDownloadingException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public AutoUpdateFileDownloadingException(string url, string path, Exception innerException) : this(
            $"Error has occured while downloading file from {url} to {path}", url, path, innerException)
        {}
        
        public AutoUpdateFileDownloadingException(string message, string url, string path, Exception innerException) : base(message, innerException)
        {
            Url = url;
            Path = path;
        }
    }
}
