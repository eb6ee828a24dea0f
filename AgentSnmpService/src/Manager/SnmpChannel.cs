using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using FrontIT.Monads;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// Sends its GETs from one socket to the device's endpoint, each with the next request id.
	/// </summary>
	public class SnmpChannel : ISnmpChannel
	{
		private readonly IPEndPoint _endPoint;
		private readonly OctetString _community;
		private readonly VersionCode _version;
		private readonly int _timeout;
		private readonly Socket _socket;
		/// <summary>
		/// Request ids are counted per channel.
		/// </summary>
		private readonly IdGenerator _requestIds = new IdGenerator();

		public SnmpChannel(IPAddress ip, int port, string community, VersionCode version, int timeout)
		{
			_endPoint = new IPEndPoint(ip, port);
			_community = new OctetString(community);
			_version = version;
			_timeout = timeout;
			// The socket is IPv4 UDP, so the endpoint address must be IPv4.
			_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		}

		public Maybe<Variable> Get(ObjectIdentifier oid)
		{
			ISnmpMessage response;
			try
			{
				var request = new GetRequestMessage(_requestIds.NextId, _version, _community, new List<Variable> { new Variable(oid) });
				response = request.GetResponse(_timeout, _endPoint, _socket);
			}
			catch (Lextm.SharpSnmpLib.Messaging.TimeoutException e)
			{
				// The library's timeout is rethrown as System.TimeoutException, naming the
				// endpoint and OID.
				throw new System.TimeoutException($"No answer from {_endPoint} for {oid}", e);
			}

			var errorCode = response.Pdu().ErrorStatus.ToErrorCode();
			// A v1 agent reports a missing object as NoSuchName. That status and the v2c exception
			// values below both give None, not an error.
			if (errorCode == ErrorCode.NoSuchName)
				return Maybe.None<Variable>();
			if (errorCode != ErrorCode.NoError)
				throw new SnmpException($"GET {oid} from {_endPoint} returned {errorCode}");

			// Only one OID is asked for, so only the first binding is read.
			var variable = response.Pdu().Variables[0];
			var type = variable.Data.TypeCode;
			return type == SnmpType.NoSuchObject || type == SnmpType.NoSuchInstance || type == SnmpType.EndOfMibView
				? Maybe.None<Variable>()
				: Maybe.Some(variable);
		}

		public void Dispose()
		{
			// Get fails once the channel is disposed.
			_socket.Dispose();
		}
	}
}
