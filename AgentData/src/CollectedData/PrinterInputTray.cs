using System.Runtime.Serialization;
using Agent.Data.Helpers;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// One row of the Printer-MIB input table (prtInputTable).
	/// </summary>
	[DataContract (Name = "PrinterInputTray", Namespace = "Agent")]
	public class PrinterInputTray
	{
		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string MediaName { get; set; }

		/// <summary>
		/// prtInputCapacityUnit, e.g. 8 sheets.
		/// </summary>
		[DataMember]
		public int Unit { get; set; }

		/// <summary>
		/// prtInputStatus, a sub-unit status bit mask.
		/// </summary>
		[DataMember]
		public int Status { get; set; }

		/// <summary>
		/// -1 other, -2 unknown.
		/// </summary>
		[DataMember]
		public int MaxCapacity { get; set; }

		/// <summary>
		/// -1 other, -2 unknown, -3 at least one unit.
		/// </summary>
		[DataMember]
		public int CurrentCapacity { get; set; }

		/// <summary>
		/// CurrentCapacity in percent of MaxCapacity; -1 when either is not a count.
		/// </summary>
		[IgnoreDataMember]
		public int CurrentCapacityPercent => PrinterMib.Percent (CurrentCapacity, MaxCapacity);

		/// <summary>
		/// Below 10% of a known capacity.
		/// </summary>
		[IgnoreDataMember]
		public bool DangerouslyLow => PrinterMib.IsBelowPercent (CurrentCapacity, MaxCapacity, 10);

		[IgnoreDataMember]
		public string MaxCapacityText => PrinterMib.CapacityText (MaxCapacity);

		[IgnoreDataMember]
		public string CurrentCapacityText => PrinterMib.CapacityText (CurrentCapacity);

		[IgnoreDataMember]
		public string StatusText => PrinterMib.SubUnitStatusText (Status);
	}
}
