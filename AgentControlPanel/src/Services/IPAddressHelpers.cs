/*
 * Works out the IPv4 subnets of this machine's network interfaces and turns a subnet into its
 * range of usable host addresses. GetAllLocalIp4Addresses walks the interfaces that are up and not
 * loopback, and passes each IPv4 unicast address with its mask to GetSubnet. GetSubnetIpsRange
 * then takes the network and broadcast pair GetSubnet returns and trims one address from each end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Agent.ControlPanel.Services
{
	public class IPAddressHelpers
	{
		/// <summary>
		/// Yields lazily, so the interfaces are read only as the caller enumerates. An interface
		/// with several IPv4 addresses yields one pair per address.
		/// </summary>
		public static IEnumerable<Tuple<IPAddress, IPAddress>> GetAllLocalIp4Addresses()
		{
			var interfaces = NetworkInterface.GetAllNetworkInterfaces();
			foreach (var networkInterface in interfaces)
			{
				if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
					continue;

				if (networkInterface.OperationalStatus != OperationalStatus.Up)
					continue;

				var properties = networkInterface.GetIPProperties();
				foreach (var unicastIpAddressInformation in properties.UnicastAddresses.Where(uipi => uipi.Address.AddressFamily == AddressFamily.InterNetwork))
				{
					yield return GetSubnet(unicastIpAddressInformation.Address, unicastIpAddressInformation.IPv4Mask);
				}

				// Empty line between interfaces.
				Console.WriteLine();
			}
		}

		public static Tuple<IPAddress, IPAddress> GetSubnet(IPAddress ip, IPAddress subnetMask)
		{
			// Byte order does not matter here: AND, OR and NOT act on each byte independently, and
			// GetBytes writes the bytes back in the order ToInt32 read them.
			var ipAdrBytes = BitConverter.ToInt32(ip.GetAddressBytes(), 0);
			var subnetMaskBytes = BitConverter.ToInt32(subnetMask.GetAddressBytes(), 0);

			var subnetAdr = ipAdrBytes & subnetMaskBytes;
			var broadcastAdr = (ipAdrBytes & subnetMaskBytes) | ~subnetMaskBytes;

			return Tuple.Create(new IPAddress(BitConverter.GetBytes(subnetAdr)), new IPAddress(BitConverter.GetBytes(broadcastAdr)));
		}

		public static Tuple<IPAddress, IPAddress> GetSubnetIpsRange(IPAddress subnetAddress, IPAddress broadcastAddress)
		{
			// Converts to host order first so that +1 and -1 below act on the numeric address, not
			// on the first byte in memory.
			var subnetAdr = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(subnetAddress.GetAddressBytes(), 0));
			var broadcastAdr = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(broadcastAddress.GetAddressBytes(), 0));

			var firstIpInRange = subnetAdr + 1;
			var lastIpInRange = broadcastAdr - 1;

			return Tuple.Create(
				new IPAddress(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(firstIpInRange))),
				new IPAddress(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(lastIpInRange))));
		}
	}
}
