using System.Runtime.Serialization;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// One row of the Printer-MIB colorant table: the marker it belongs to and its name.
	/// </summary>
	[DataContract (Name = "PrinterMarkerColorant", Namespace = "Agent")]
	public class PrinterMarkerColorant
	{
		[DataMember]
		public int MarkerIndex { get; set; }

		/// <summary>
		/// Colorant name, e.g. "magenta".
		/// </summary>
		[DataMember]
		public string Value { get; set; }
	}
}
