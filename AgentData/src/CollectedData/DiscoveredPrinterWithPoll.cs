using System.Runtime.Serialization;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// A discovered printer with its last poll result, for the panel's printer list.
	/// </summary>
	[DataContract (Name = "DiscoveredPrinterWithPoll", Namespace = "Agent")]
	public class DiscoveredPrinterWithPoll
	{
		[DataMember]
		public DiscoveredPrinter Printer { get; set; }

		/// <summary>
		/// Null when the printer has not been polled yet.
		/// </summary>
		[DataMember]
		public PrinterPollResult LastPoll { get; set; }
	}
}
