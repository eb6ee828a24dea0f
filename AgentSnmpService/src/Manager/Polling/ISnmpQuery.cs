using System.Collections.Generic;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Agent.SnmpService.Manager.Polling
{
    /// <summary>
    /// SNMP reads of one device: a GET of one value, or the messages of a whole subtree.
    /// </summary>
    public interface ISnmpQuery
    {
        ISnmpMessage Query(ObjectIdentifier oid);
        List<ISnmpMessage> QueryList(ObjectIdentifier oid);
    }

    public interface IQueryStatistics
    {
        void AddSentPacket(int bytes);
        void AddReceivedPacket(int bytes);
    }

    /// <summary>
    /// Traffic of the queries of one device's poll; queries may run on several threads.
    /// </summary>
    public class QueryStatistics : IQueryStatistics
    {
        private long _packetsSent;
        private long _packetsReceived;
        private long _bytesSent;
        private long _bytesReceived;

        public long PacketsSent => System.Threading.Interlocked.Read(ref _packetsSent);
        public long PacketsReceived => System.Threading.Interlocked.Read(ref _packetsReceived);
        public long BytesSent => System.Threading.Interlocked.Read(ref _bytesSent);
        public long BytesReceived => System.Threading.Interlocked.Read(ref _bytesReceived);

        public void AddSentPacket(int bytes)
        {
            System.Threading.Interlocked.Increment(ref _packetsSent);
            System.Threading.Interlocked.Add(ref _bytesSent, bytes);
        }

        public void AddReceivedPacket(int bytes)
        {
            System.Threading.Interlocked.Increment(ref _packetsReceived);
            System.Threading.Interlocked.Add(ref _bytesReceived, bytes);
        }
    }
}
