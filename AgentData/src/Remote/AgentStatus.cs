/*
 * Reports the agent's discovery, polling and reporting state as a WCF data contract named
 * AgentStatus in the Agent namespace; each activity has previous and next times, an in-progress or
 * success flag, and status text.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Agent.Data.Remote
{
    [DataContract(Name = "AgentStatus", Namespace = "Agent")]
    public class AgentStatus
    {
        [DataMember]
        public DateTime? PreviousDiscovery { get; set; }
        [DataMember]
        public DateTime? NextDiscovery { get; set; }
        [DataMember]
        public bool IsDiscovering { get; set; }
        [DataMember]
        public string DiscoveryStatus { get; set; }
        [DataMember]
        public DateTime? PreviousPoll { get; set; }
        [DataMember]
        public DateTime? NextPoll { get; set; }
        [DataMember]
        public bool IsPolling { get; set; }
        [DataMember]
        public string PollStatus { get; set; }
        [DataMember]
        public DateTime? PreviousReport { get; set; }
        [DataMember]
        public bool PreviousReportSuccess { get; set; }
        [DataMember]
        public string PreviousReportStatus { get; set; }
        [DataMember]
        public DateTime? NextReport { get; set; }
        /// <summary>
        /// Without a Name on the attribute, the contract member keeps the lower-case property name
        /// isFirstRun.
        /// </summary>
        [DataMember]
        public bool isFirstRun { get; set; }
    }
}
