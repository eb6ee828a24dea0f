using System.Runtime.Serialization;
using Agent.Data.Helpers;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// One row of the Printer-MIB marker supplies table (prtMarkerSuppliesTable).
	/// </summary>
	[DataContract (Name = "PrinterSupply", Namespace = "Agent")]
	public class PrinterSupply
	{
		[DataMember]
		public int Index { get; set; }

		[DataMember]
		public int MarkerIndex { get; set; }

		/// <summary>
		/// 1-based index into the colorant table; 0 when the supply has no colorant.
		/// </summary>
		[DataMember]
		public int ColorantIndex { get; set; }

		/// <summary>
		/// prtMarkerSuppliesClass: 3 consumed, 4 filled (receptacle).
		/// </summary>
		[DataMember]
		public int Class { get; set; }

		/// <summary>
		/// prtMarkerSuppliesType, e.g. 3 toner, 21 toner cartridge.
		/// </summary>
		[DataMember]
		public int Type { get; set; }

		[DataMember]
		public string Description { get; set; }

		/// <summary>
		/// prtMarkerSuppliesSupplyUnit, e.g. 19 percent.
		/// </summary>
		[DataMember]
		public int Units { get; set; }

		/// <summary>
		/// -1 other, -2 unknown.
		/// </summary>
		[DataMember]
		public int MaxCapacity { get; set; }

		/// <summary>
		/// -1 other, -2 unknown, -3 some remaining.
		/// </summary>
		[DataMember]
		public int Level { get; set; }

		/// <summary>
		/// Colorant name, e.g. "black"; null when unknown.
		/// </summary>
		[DataMember]
		public string ColorantValue { get; set; }

		/// <summary>
		/// Below 10% of a known capacity, or reported only as "some remaining".
		/// </summary>
		[IgnoreDataMember]
		public bool DangerouslyLow => Level == -3 || PrinterMib.IsBelowPercent (Level, MaxCapacity, 10);

		[IgnoreDataMember]
		public string TypeText => PrinterMib.SupplyTypeText (Type);

		[IgnoreDataMember]
		public string UnitsText => PrinterMib.SupplyUnitText (Units);

		[IgnoreDataMember]
		public string MaxCapacityText => PrinterMib.CapacityText (MaxCapacity);

		[IgnoreDataMember]
		public string LevelText => PrinterMib.CapacityText (Level);
	}
}
