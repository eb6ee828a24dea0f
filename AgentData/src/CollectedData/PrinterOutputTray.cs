using System.Runtime.Serialization;
using Agent.Data.Helpers;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// One row of the Printer-MIB output table (prtOutputTable).
	/// </summary>
	[DataContract (Name = "PrinterOutputTray", Namespace = "Agent")]
	public class PrinterOutputTray
	{
		[DataMember]
		public string Description { get; set; }

		/// <summary>
		/// prtOutputCapacityUnit, e.g. 8 sheets.
		/// </summary>
		[DataMember]
		public int Unit { get; set; }

		/// <summary>
		/// prtOutputStatus, a sub-unit status bit mask.
		/// </summary>
		[DataMember]
		public int Status { get; set; }

		/// <summary>
		/// -1 other, -2 unknown.
		/// </summary>
		[DataMember]
		public int MaxCapacity { get; set; }

		/// <summary>
		/// Space left in the tray; -1 other, -2 unknown, -3 at least one unit.
		/// </summary>
		[DataMember]
		public int RemainingCapacity { get; set; }

		/// <summary>
		/// Less than 10% of a known capacity is left, so the tray is nearly full.
		/// </summary>
		[IgnoreDataMember]
		public bool DangerouslyLow => PrinterMib.IsBelowPercent (RemainingCapacity, MaxCapacity, 10);

		[IgnoreDataMember]
		public string MaxCapacityText => PrinterMib.CapacityText (MaxCapacity);

		/// <summary>
		/// The remaining capacity as text (the panel's "current capacity" column).
		/// </summary>
		[IgnoreDataMember]
		public string CurrentCapacityText => PrinterMib.CapacityText (RemainingCapacity);

		[IgnoreDataMember]
		public string StatusText => PrinterMib.SubUnitStatusText (Status);
	}
}
