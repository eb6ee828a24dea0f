using System.Runtime.Serialization;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// One row of the Printer-MIB alert table (prtAlertTable).
	/// </summary>
	[DataContract (Name = "PrinterAlert", Namespace = "Agent")]
	public class PrinterAlert
	{
		[DataMember]
		public int AlertIndex { get; set; }

		[DataMember]
		public int SeverityLevel { get; set; }

		[DataMember]
		public int TrainingLevel { get; set; }

		[DataMember]
		public int AlertGroup { get; set; }

		[DataMember]
		public int AlertGroupIndex { get; set; }

		[DataMember]
		public int AlertLocation { get; set; }

		[DataMember]
		public int AlertCode { get; set; }

		[DataMember]
		public string Description { get; set; }

		/// <summary>
		/// sysUpTime (TimeTicks) when the alert was raised.
		/// </summary>
		[DataMember]
		public long AlertTime { get; set; }
	}
}
