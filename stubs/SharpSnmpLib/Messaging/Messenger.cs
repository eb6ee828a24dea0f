// Stand-in for Lextm.SharpSnmpLib (a small working replacement written for this project).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging
{
    /// <summary>
    /// Sending. The accessors Pdu(), Variables(), RequestId() and ToBytes() are in
    /// Lextm.SharpSnmpLib.SnmpMessageExtension, because some callers import only that namespace.
    /// </summary>
    public static class MessagingExtension
    {
        /// <summary>Sends over a new UDP socket; see the overload with a socket.</summary>
        public static ISnmpMessage GetResponse(this ISnmpMessage request, int timeout, IPEndPoint receiver)
        {
            using (var socket = new Socket(receiver.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                return request.GetResponse(timeout, receiver, socket);
        }

        /// <summary>
        /// Sends the request to receiver and waits up to timeout ms (0 or less: no limit) for a
        /// response or report with the same request id; other datagrams are skipped. Throws
        /// Messaging.TimeoutException when none comes. The socket is not closed.
        /// </summary>
        public static ISnmpMessage GetResponse(this ISnmpMessage request, int timeout, IPEndPoint receiver, Socket udpSocket)
        {
            if (receiver == null)
                throw new ArgumentNullException(nameof(receiver));
            if (udpSocket == null)
                throw new ArgumentNullException(nameof(udpSocket));
            var id = request.RequestId();
            udpSocket.SendTo(request.ToBytes(), receiver);

            var buffer = new byte[65536];
            var watch = Stopwatch.StartNew();
            while (true)
            {
                var left = timeout - watch.ElapsedMilliseconds;
                if (timeout > 0 && left <= 0)
                    throw new TimeoutException($"No response from {receiver} within {timeout} ms");
                var wait = timeout > 0 ? (int)Math.Min(left * 1000, int.MaxValue) : -1;
                if (!udpSocket.Poll(wait, SelectMode.SelectRead))
                    continue;

                EndPoint from = new IPEndPoint(receiver.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                int count;
                try
                {
                    count = udpSocket.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset || e.SocketErrorCode == SocketError.ConnectionRefused)
                {
                    // ICMP port unreachable of an earlier datagram (Windows reports it here): keep waiting.
                    continue;
                }

                IList<ISnmpMessage> messages;
                try
                {
                    messages = MessageFactory.ParseMessages(buffer, 0, count, new UserRegistry());
                }
                catch (SnmpException)
                {
                    continue;
                }
                var reply = messages.FirstOrDefault(m => m.RequestId() == id
                    && (m.Body.TypeCode == SnmpType.ResponsePdu || m.Body.TypeCode == SnmpType.ReportPdu));
                if (reply != null)
                    return reply;
            }
        }
    }

    public enum WalkMode
    {
        /// <summary>Goes on past the subtree until the end of the agent's MIB.</summary>
        Default,
        /// <summary>Stops at the first OID outside the subtree.</summary>
        WithinSubtree,
    }

    public static class Messenger
    {
        private static readonly IdGenerator Ids = new IdGenerator();

        /// <summary>
        /// GETNEXT from table on; each returned variable is added to list. Stops at endOfMibView
        /// (v2c), at error-status noSuchName (v1), at the first OID outside table (WithinSubtree),
        /// or when the agent does not move forward. Another error status throws SnmpException; a
        /// request without answer throws Messaging.TimeoutException (timeout is per request).
        /// Returns the number of variables added.
        /// </summary>
        public static int Walk(VersionCode version, IPEndPoint endpoint, OctetString community, ObjectIdentifier table, IList<Variable> list, int timeout, WalkMode mode)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));
            var prefix = table.ToNumerical();
            var current = table;
            var count = 0;
            while (true)
            {
                var pdu = new GetNextRequestMessage(Ids.NextId, version, community, new List<Variable> { new Variable(current) })
                    .GetResponse(timeout, endpoint).Pdu();
                var error = pdu.ErrorStatus.ToErrorCode();
                if (error == ErrorCode.NoSuchName)
                    break;
                if (error != ErrorCode.NoError)
                    throw new SnmpException($"GETNEXT {current} to {endpoint} returned error {error} at index {pdu.ErrorIndex}");
                if (pdu.Variables.Count == 0)
                    throw new SnmpException($"GETNEXT {current} to {endpoint} returned no variable");

                var next = pdu.Variables[0];
                if (next.Data.TypeCode == SnmpType.EndOfMibView)
                    break;
                if (mode == WalkMode.WithinSubtree && !next.Id.ToNumerical().Take(prefix.Length).SequenceEqual(prefix))
                    break;
                if (next.Id.CompareTo(current) <= 0)
                    break;
                list.Add(next);
                count++;
                current = next.Id;
            }
            return count;
        }
    }

    /// <summary>No response within the timeout. Not a System.TimeoutException (callers catch both).</summary>
    public class TimeoutException : Exception
    {
        public TimeoutException(string message) : base(message) { }
    }

    /// <summary>Thread-safe request ids: 1, 2, 3, ... and back to 1 after int.MaxValue.</summary>
    public sealed class IdGenerator
    {
        private int _last;

        public int NextId
        {
            get
            {
                while (true)
                {
                    var id = Interlocked.Increment(ref _last);
                    if (id > 0)
                        return id;
                    Interlocked.CompareExchange(ref _last, 0, id);
                }
            }
        }
    }
}
