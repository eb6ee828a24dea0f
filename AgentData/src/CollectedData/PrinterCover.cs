using System.Runtime.Serialization;
using Agent.Data.Helpers;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// One row of the Printer-MIB cover table (prtCoverTable).
	/// </summary>
	[DataContract (Name = "PrinterCover", Namespace = "Agent")]
	public class PrinterCover
	{
		[DataMember]
		public string Description { get; set; }

		/// <summary>
		/// prtCoverStatus: 1 other, 3 open, 4 closed, 5 interlock open, 6 interlock closed.
		/// </summary>
		[DataMember]
		public int Status { get; set; }

		[IgnoreDataMember]
		public string StatusText => PrinterMib.CoverStatusText (Status);
	}
}
