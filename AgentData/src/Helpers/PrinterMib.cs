using System.Collections.Generic;

namespace Agent.Data.Helpers
{
	/// <summary>
	/// Texts and checks for Printer-MIB values, shared by the supply, tray and cover types.
	/// </summary>
	internal static class PrinterMib
	{
		/// <summary>
		/// A capacity or level: -1 other, -2 unknown, -3 at least one unit; otherwise the number.
		/// </summary>
		public static string CapacityText (int value)
		{
			switch (value)
			{
				case -1: return "Other";
				case -2: return "Unknown";
				case -3: return "At least one unit";
				default: return value.ToString ();
			}
		}

		/// <summary>
		/// value in percent of max, rounded down; -1 unless both are counts and max is above 0.
		/// </summary>
		public static int Percent (int value, int max)
		{
			return value >= 0 && max > 0 ? (int) ((long) value * 100 / max) : -1;
		}

		public static bool IsBelowPercent (int value, int max, int percent)
		{
			return Percent (value, max).InBetween (0, percent, true, false);
		}

		public static string SupplyTypeText (int value) => Lookup (Identifiers.SupplyType, value);

		public static string SupplyUnitText (int value) => Lookup (Identifiers.SupplyUnit, value);

		public static string CoverStatusText (int value) => Lookup (Identifiers.CoverStatus, value);

		/// <summary>
		/// A sub-unit status bit mask (prtInputStatus, prtOutputStatus): availability, then the flags set.
		/// </summary>
		public static string SubUnitStatusText (int value)
		{
			string availability;
			switch (value & 7)
			{
				case 0: availability = "Available, idle"; break;
				case 2: availability = "Available, standby"; break;
				case 4: availability = "Available, active"; break;
				case 6: availability = "Available, busy"; break;
				case 1: availability = "Unavailable, on request"; break;
				case 3: availability = "Unavailable, broken"; break;
				default: availability = "Unknown"; break;
			}
			var parts = new List<string> { availability };
			if ((value & 8) != 0) parts.Add ("non-critical alerts");
			if ((value & 16) != 0) parts.Add ("critical alerts");
			if ((value & 32) != 0) parts.Add ("off-line");
			if ((value & 64) != 0) parts.Add ("transitioning");
			return string.Join ("; ", parts);
		}

		private static string Lookup (IDictionary<long, string> names, int value)
		{
			string name;
			return names.TryGetValue (value, out name) ? name : value.ToString ();
		}
	}
}
