/*
 * Sends SNMP requests to a device using the port and version held in ProtocolData. QueryOID issues
 * one Get for an OID that can be extended by a row and a column index. QueryOIDList walks a
 * subtree with GetNext requests and feeds each returned variable into the next request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Agent.SnmpService.Manager.Polling.Queries;
using log4net;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Agent.SnmpService.Manager.SNMPHelpers
{
	public class Query
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static ISnmpMessage QueryOID(IPAddress ip, ObjectIdentifier oid, uint? row, uint? col, string community)
		{
			return QueryOID(ip, oid.ToNumerical(), row, col, community);
		}

		public static ISnmpMessage QueryOID(IPAddress ip, uint[] oid, uint? row, uint? col, string community)
		{
			Log.Debug($"Querying {ip} {string.Join(".", oid)}");

			var resultOids = new List<Variable>();
			// The row is appended before the column; for example, oid 1.3.6.1.2.1.2.2.1 with row 2
			// and column 10 requests 1.3.6.1.2.1.2.2.1.2.10.
			var resultOid = oid.ToList();

			if (row != null)
				resultOid.Add(row.Value);
			if (col != null)
				resultOid.Add(col.Value);

			resultOids.Add(new Variable(resultOid.ToArray()));

			try
			{
				var request = new GetRequestMessage(1, ProtocolData.Ver, new OctetString(community), resultOids);
				Log.Debug(
					$"{request} [{request.Variables().FormatVariables(";")}] -> {ip}:{ProtocolData.Port}");
				// Waits up to 1500 ms. A timeout is logged and yields null, while other
				// exceptions, including the error-status one below, reach the caller.
				var response = request.GetResponse(1500, new IPEndPoint(ip, ProtocolData.Port));
				Log.Debug($"{ip}:{ProtocolData.Port} -> Received [{response.Pdu().Variables.FormatVariables(";")}]");

				var errorCode = response.Pdu().ErrorStatus.ToErrorCode();

				if (errorCode != ErrorCode.NoError)
					throw new SnmpException($"SNMP Query for {response.Pdu().Variables.FormatVariables(";")} returned error: {errorCode}");

				return response;
			}
			catch (Lextm.SharpSnmpLib.Messaging.TimeoutException x)
			{
				Log.Error(x);
			}
			return null;
		}

		public static List<ISnmpMessage> QueryOIDList(IPAddress ip, ObjectIdentifier oid, string community)
		{
			return QueryOIDList(ip, oid.ToNumerical(), community);
		}

		/// <summary>
		/// Walks the subtree below the given OID with repeated GetNext requests,
		/// collecting every response that still lies within that subtree.
		/// </summary>
		public static List<ISnmpMessage> QueryOIDList(IPAddress ip, uint[] oid, string community)
		{
			Log.Debug($"Querying list {ip} {string.Join(".", oid)}");
			var output = new List<ISnmpMessage>();
			// The walk starts from the root OID. After each in-subtree answer, this list is
			// replaced by the returned variable so that the next GetNext continues from it.
			var resultOid = new List<Variable> { new Variable(oid) };

			var endpoint = new IPEndPoint(ip, ProtocolData.Port);
			bool x = true;

			do
			{
				ISnmpMessage response;
				try
				{
					// Each step waits up to 1000 ms, so a device that is silent at the first step
					// yields an empty list.
					response =
						new GetNextRequestMessage(1, ProtocolData.Ver, new OctetString(community), resultOid).GetResponse
							(1000, endpoint);
				}
				catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
				{
					// A device that does not answer ends the walk with what was collected.
					break;
				}
				var pdu = response.Pdu();

				// NoSuchName marks the end of the agent's MIB under v1 and ends the walk; any other
				// non-zero error status throws.
				var errorIndex = pdu.ErrorStatus.ToInt32();
				var errorCode = pdu.ErrorStatus.ToErrorCode();

				if (errorCode == ErrorCode.NoSuchName)
					break;
				if (errorIndex != 0)
					throw new SnmpException($"SNMP Query returned error code: {errorIndex} {errorCode}");

				resultOid.Clear();
				var resultVariable = pdu.Variables[0];

				// Prefix test: with oid 1.3.6.1.2.1.1 (length 7), a returned 1.3.6.1.2.1.2.1.0 has
				// first seven parts 1.3.6.1.2.1.2, so the walk stops.
				x =
					resultVariable.Id.ToNumerical()
						.Take(oid.Length).ToArray()
						.SequenceEqual(oid);

				// In a do-while, continue jumps to the condition, which is false here, so the
				// out-of-subtree response is dropped and the loop ends.
				if (!x) continue;

				output.Add(response);
				resultOid.Add(resultVariable);
			}

			while (x);

			return output;
		}
	}
}
