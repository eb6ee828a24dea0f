using System.Runtime.Serialization;

namespace Agent.AutoUpdater
{
    /// <summary>
    /// Contract names match the update XML: root VersionConfig with no namespace, and the
    /// AppFileURL element maps onto DownloadUrl.
    /// </summary>
    [DataContract(Name = "VersionConfig", Namespace = "")]
    public class AgentUpdate
    {
        /// <summary>
        /// URL to the file that should be downloaded.
        /// </summary>
        [DataMember(Name = "AppFileURL")]
        public string DownloadUrl { get; set; }

        /// <summary>
        /// Checksum of the file at the <see cref="DownloadUrl"/>.
        /// </summary>
        [DataMember]
        public string Checksum { get; set; }

        /// <summary>
        /// Version of software that is available at the <see cref="DownloadUrl"/>.
        /// </summary>
        [DataMember]
        public string AvailableVersion { get; set; }
    }
}
