using System.Runtime.Serialization;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// One entry of a poll's readings log, e.g. a meter read, a calculated value or an error.
	/// </summary>
	[DataContract (Name = "MeterEvent", Namespace = "Agent")]
	public class MeterEvent
	{
		/// <summary>
		/// What produced the event, e.g. "System", "Constraint", "Polling".
		/// </summary>
		[DataMember]
		public string Type { get; set; }

		[DataMember]
		public MeterStatus Status { get; set; }

		/// <summary>
		/// The OID involved, in dotted text; null when none.
		/// </summary>
		[DataMember]
		public string Oid { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Details { get; set; }
	}

	/// <summary>
	/// Outcome of a MeterEvent.
	/// </summary>
	public enum MeterStatus
	{
		Success,
		Warning,
		Error,
	}
}
