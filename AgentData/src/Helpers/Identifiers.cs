using System.Collections.Generic;

namespace Agent.Data.Helpers
{
	/// <summary>
	/// Names of Printer-MIB (RFC 3805) enumerations.
	/// </summary>
	public static class Identifiers
	{
		/// <summary>
		/// prtMarkerMarkTech values.
		/// </summary>
		public static readonly IDictionary<long, string> PrinterTechnology = new Dictionary<long, string>
		{
			{ 1, "Other" }, { 2, "Unknown" }, { 3, "Electrophotographic LED" }, { 4, "Electrophotographic laser" },
			{ 5, "Electrophotographic other" }, { 6, "Impact moving head dot matrix 9 pin" },
			{ 7, "Impact moving head dot matrix 24 pin" }, { 8, "Impact moving head dot matrix other" },
			{ 9, "Impact moving head fully formed" }, { 10, "Impact band" }, { 11, "Impact other" },
			{ 12, "Inkjet aqueous" }, { 13, "Inkjet solid" }, { 14, "Inkjet other" }, { 15, "Pen" },
			{ 16, "Thermal transfer" }, { 17, "Thermal sensitive" }, { 18, "Thermal diffusion" }, { 19, "Thermal other" },
			{ 20, "Electroerosion" }, { 21, "Electrostatic" }, { 22, "Photographic microfiche" },
			{ 23, "Photographic imagesetter" }, { 24, "Photographic other" }, { 25, "Ion deposition" }, { 26, "E-beam" },
			{ 27, "Typesetter" },
		};

		/// <summary>
		/// prtMarkerSuppliesType values.
		/// </summary>
		internal static readonly IDictionary<long, string> SupplyType = new Dictionary<long, string>
		{
			{ 1, "Other" }, { 2, "Unknown" }, { 3, "Toner" }, { 4, "Waste toner" }, { 5, "Ink" }, { 6, "Ink cartridge" },
			{ 7, "Ink ribbon" }, { 8, "Waste ink" }, { 9, "OPC" }, { 10, "Developer" }, { 11, "Fuser oil" },
			{ 12, "Solid wax" }, { 13, "Ribbon wax" }, { 14, "Waste wax" }, { 15, "Fuser" }, { 16, "Corona wire" },
			{ 17, "Fuser oil wick" }, { 18, "Cleaner unit" }, { 19, "Fuser cleaning pad" }, { 20, "Transfer unit" },
			{ 21, "Toner cartridge" }, { 22, "Fuser oiler" }, { 23, "Water" }, { 24, "Waste water" },
			{ 25, "Glue water additive" }, { 26, "Waste paper" }, { 27, "Binding supply" }, { 28, "Banding supply" },
			{ 29, "Stitching wire" }, { 30, "Shrink wrap" }, { 31, "Paper wrap" }, { 32, "Staples" }, { 33, "Inserts" },
			{ 34, "Covers" },
		};

		/// <summary>
		/// prtMarkerSuppliesSupplyUnit values.
		/// </summary>
		internal static readonly IDictionary<long, string> SupplyUnit = new Dictionary<long, string>
		{
			{ 1, "Other" }, { 2, "Unknown" }, { 3, "1/10000 inch" }, { 4, "Micrometers" }, { 7, "Impressions" },
			{ 8, "Sheets" }, { 11, "Hours" }, { 12, "1/1000 ounce" }, { 13, "1/10 gram" }, { 14, "1/100 fluid ounce" },
			{ 15, "1/10 milliliter" }, { 16, "Feet" }, { 17, "Meters" }, { 18, "Items" }, { 19, "Percent" },
		};

		/// <summary>
		/// prtCoverStatus values.
		/// </summary>
		internal static readonly IDictionary<long, string> CoverStatus = new Dictionary<long, string>
		{
			{ 1, "Other" }, { 3, "Open" }, { 4, "Closed" }, { 5, "Interlock open" }, { 6, "Interlock closed" },
		};
	}
}
