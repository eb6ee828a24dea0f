using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Agent.SnmpService.Manager.Discoverer
{
	/// <summary>
	/// Probes addresses with SNMP and blocks until the answers are in. Factory makes the
	/// discoverers that the discovery uses.
	/// </summary>
	public abstract class BlockingDiscoverer
	{
		public static BlockingDiscovererFactory Factory { get; } = new BlockingAsyncDiscoverer.AsyncDiscovererFactory();

		public abstract BlockingDiscovererResult Discover(IEnumerable<IPAddress> addresses, CancellationToken cancellation);
	}

	public abstract class BlockingDiscovererFactory
	{
		public abstract BlockingDiscoverer Create(VersionCode version, string community, int port, TimeSpan packetDelay);
	}

	/// <summary>
	/// The valid answers of one Discover call and its traffic.
	/// </summary>
	public class BlockingDiscovererResult
	{
		/// <summary>
		/// Filled by the one receive chain of a Discover call, read after it returns.
		/// </summary>
		public IList<SnmpDiscoveryResponse> Discoveries { get; } = new List<SnmpDiscoveryResponse>();

		public long PacketsSent { get; set; }
		public long PacketsReceived { get; set; }
		public long BytesSent { get; set; }
		public long BytesReceived { get; set; }
	}

	/// <summary>
	/// A GET of sysObjectID.0, the question every SNMP device answers.
	/// </summary>
	public class SnmpDiscoveryRequest
	{
		private static readonly IdGenerator RequestIds = new IdGenerator();

		public SnmpDiscoveryRequest(IPEndPoint ip, VersionCode version, OctetString community)
		{
			Ip = ip;
			RequestId = RequestIds.NextId;
			Bytes = new GetRequestMessage(RequestId, version, community, new List<Variable> { new Variable(OidStore.SysObjectIdOid) }).ToBytes();
		}

		public IPEndPoint Ip { get; }
		public int RequestId { get; }
		public byte[] Bytes { get; }
	}
}
