using System;
using System.Runtime.Serialization;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// One polling run over all visible printers; a report is built from one poll.
	/// </summary>
	[DataContract (Name = "Poll", Namespace = "Agent")]
	public class Poll
	{
		/// <summary>
		/// Primary key; null until stored.
		/// </summary>
		[DataMember]
		public long? Id { get; set; }

		/// <summary>
		/// The date the poll's report stands for; null when not set.
		/// </summary>
		[DataMember]
		public DateTime? ReportDate { get; set; }
	}
}
