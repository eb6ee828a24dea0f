using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Agent.Data.Helpers
{
	public static class HelperExtensions
	{
		/// <summary>
		/// Whether value lies between low and high; the flags say whether each bound counts as inside.
		/// </summary>
		public static bool InBetween<T> (this T value, T low, T high, bool includeLow, bool includeHigh) where T : IComparable<T>
		{
			var fromLow = value.CompareTo (low);
			var toHigh = value.CompareTo (high);
			return (includeLow ? fromLow >= 0 : fromLow > 0) && (includeHigh ? toHigh <= 0 : toHigh < 0);
		}

		/// <summary>
		/// "00:1A:2B:3C:4D:5E"; an empty string for null or PhysicalAddress.None.
		/// </summary>
		public static string AsText (this PhysicalAddress address)
		{
			var bytes = address?.GetAddressBytes ();
			return bytes == null || bytes.Length == 0 ? string.Empty : string.Join (":", bytes.Select (b => b.ToString ("X2")));
		}
	}
}
