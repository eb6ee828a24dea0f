// Stand-in for the server's contract library (Server.Data, Server.Data.Dto, Server.Data.PollTasks;
// not served): the data contracts that Shared's IAgentConfigService names, with the members the agent
// reads. Written for this project from the agent's uses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Server.Data
{
    /// <summary>
    /// One speed setting serves discovery (Low, Medium, High) and polling (Fast, Hard, NonStop).
    /// </summary>
    public enum ThroughputUsage
    {
        Low,
        Medium,
        High,
        Fast,
        Hard,
        NonStop
    }

    public interface IPeriodicScheduleConfig
    {
        /// <summary>Monday first, seven entries.</summary>
        bool[] EnabledOnWeekdays { get; }
        TimeSpan Frequency { get; }
        DateTime ActiveFrom { get; }
        DateTime ActiveTo { get; }
    }

    [DataContract(Namespace = "")]
    public class PeriodicScheduleSettings : IPeriodicScheduleConfig
    {
        [DataMember] public bool[] EnabledOnWeekdays { get; set; } = { true, true, true, true, true, true, true };
        [DataMember] public TimeSpan Frequency { get; set; }
        [DataMember] public DateTime ActiveFrom { get; set; }
        [DataMember] public DateTime ActiveTo { get; set; }
        [DataMember] public ThroughputUsage ThroughputUsage { get; set; }
    }

    [DataContract(Namespace = "")]
    public class ReportingSettings : PeriodicScheduleSettings
    {
    }

    [DataContract(Namespace = "")]
    public class DiscoverySettings : PeriodicScheduleSettings
    {
        /// <summary>Ranges as "first-last" (e.g. "10.0.0.1-10.0.0.254") or single addresses.</summary>
        [DataMember] public List<string> IpRanges { get; set; } = new List<string>();
        [DataMember] public List<string> Communities { get; set; } = new List<string>();
    }

    /// <summary>Only passed through by the agent (nothing fills or reads it), so it has no members.</summary>
    [DataContract(Namespace = "")]
    public class ReportData
    {
    }

    /// <summary>Only passed through by the agent (nothing fills or reads it), so it has no members.</summary>
    [DataContract(Namespace = "")]
    public class PrinterModel
    {
    }
}

namespace Server.Data.Dto
{
    [DataContract(Namespace = "")]
    public class LocationDto
    {
        [DataMember] public Guid Identifier { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string CompanyName { get; set; }
        [DataMember] public DiscoverySettings Discovery { get; set; }
        [DataMember] public PeriodicScheduleSettings Pooling { get; set; }
        [DataMember] public ReportingSettings Reporting { get; set; }
        [DataMember] public bool EnableTransactionalPolling { get; set; }
        [DataMember] public bool UseTransactionalPollingResults { get; set; }
        [DataMember] public List<string> CaptureMibDeviceIps { get; set; } = new List<string>();

        /// <summary>
        /// Value equality over every data member, so an unchanged location is not applied twice.
        /// </summary>
        public override bool Equals(object obj) => obj is LocationDto other && Serialize(this) == Serialize(other);

        public override int GetHashCode() => Identifier.GetHashCode();

        private static string Serialize(LocationDto location)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(typeof(LocationDto)).WriteObject(stream, location);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}

namespace Server.Data.PollTasks
{
    public enum PollTaskType
    {
        ValueFromOid,
        ValueFromMultipleOids,
        ForceValue,
        ModifyValue
    }

    [DataContract(Namespace = "")]
    public class PollTaskDefinition
    {
        [DataMember] public PollTaskType Type { get; set; }
        /// <summary>The name of the PrinterPollResult meter the task sets.</summary>
        [DataMember] public string Meter { get; set; }
        [DataMember] public string Oid { get; set; }
        [DataMember] public string[] Oids { get; set; }
        [DataMember] public bool? IncludeInTotals { get; set; }
        [DataMember] public string ForcedValue { get; set; }
        [DataMember] public int? Argument { get; set; }
    }
}
