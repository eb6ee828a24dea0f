using System.Net.NetworkInformation;
using Lextm.SharpSnmpLib;
using Agent.SnmpService.Manager.Polling;

namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// The device's MAC is the first interface address (ifPhysAddress) that is not empty.
	/// </summary>
	public class MacAddressResolver : IMacAddressResolver
	{
		private readonly NetworkInterfaceSnmpQuery _query;

		public MacAddressResolver(NetworkInterfaceSnmpQuery query)
		{
			_query = query;
		}

		public PhysicalAddress Resolve(ISnmpChannel snmpChannel)
		{
			var interfaceCount = _query.GetInterfaceCount(snmpChannel);
			for (uint index = 1; index <= interfaceCount; index++)
			{
				var address = _query.GetPhysicalAddress(snmpChannel, index);
				if (address != null && address.Length == 6 && !IsZero(address))
					return new PhysicalAddress(address);
			}
			return PhysicalAddress.None;
		}

		private static bool IsZero(byte[] address)
		{
			foreach (var b in address)
				if (b != 0) return false;
			return true;
		}
	}

	/// <summary>
	/// Reads the interfaces table of IF-MIB.
	/// </summary>
	public class NetworkInterfaceSnmpQuery
	{
		private static readonly ObjectIdentifier IfNumber = new ObjectIdentifier("1.3.6.1.2.1.2.1.0");
		private const string IfPhysAddress = "1.3.6.1.2.1.2.2.1.6.";

		/// <summary>
		/// A device without ifNumber is asked for its first interface only.
		/// </summary>
		public int GetInterfaceCount(ISnmpChannel channel)
		{
			return channel.Get(IfNumber).MatchWith(v => v.Data is Integer32 count ? count.ToInt32() : 1, () => 1);
		}

		/// <summary>
		/// Null when the interface has no address.
		/// </summary>
		public byte[] GetPhysicalAddress(ISnmpChannel channel, uint index)
		{
			return channel.Get(new ObjectIdentifier(IfPhysAddress + index))
				.MatchWith(v => v.Data is OctetString address && address.GetRaw().Length > 0 ? PhysicalAddressHelpers.StringToPhysicalAddress(address) : null, () => null);
		}
	}
}
