using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// A printer found by discovery at one address with one community.
	/// </summary>
	[DataContract (Name = "DiscoveredPrinter", Namespace = "Agent")]
	[KnownType (typeof (IPAddress))]
	public class DiscoveredPrinter
	{
		public DiscoveredPrinter (IPAddress ipAddress, string community)
		{
			IpAddress = ipAddress;
			Community = community;
		}

		/// <summary>
		/// Primary key; null until stored.
		/// </summary>
		[DataMember]
		public long? Id { get; set; }

		[DataMember]
		public IPAddress IpAddress { get; set; }

		/// <summary>
		/// The community the printer last answered to.
		/// </summary>
		[DataMember]
		public string Community { get; set; }

		[DataMember]
		public DateTime DiscoveryTime { get; set; }

		/// <summary>
		/// sysObjectID without the leading dot.
		/// </summary>
		[DataMember]
		public string SysObjectId { get; set; }

		[DataMember]
		public string PrinterKey { get; set; }

		/// <summary>
		/// sysDescr of the device.
		/// </summary>
		[DataMember]
		public string Description { get; set; }

		/// <summary>
		/// MAC address bytes; null when never resolved.
		/// </summary>
		[DataMember]
		public byte[] MacAddressData { get; set; }

		/// <summary>
		/// MacAddressData as an address; PhysicalAddress.None when unknown.
		/// </summary>
		[IgnoreDataMember]
		public PhysicalAddress MacAddress => MacAddressData == null ? PhysicalAddress.None : new PhysicalAddress (MacAddressData);

		/// <summary>
		/// Hidden printers (out of range or not seen lately) are kept but not polled.
		/// </summary>
		[DataMember]
		public bool IsHidden { get; set; }
	}
}
