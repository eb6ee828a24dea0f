// Stand-in for Lextm.SharpSnmpLib (a small working replacement written for this project).
using System.Collections.Generic;
using System.Linq;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging
{
    /// <summary>
    /// The PDU of a v1/v2c message. In a GETBULK request ErrorStatus holds non-repeaters and
    /// ErrorIndex max-repetitions, as on the wire.
    /// </summary>
    public interface ISnmpPdu
    {
        SnmpType TypeCode { get; }
        Integer32 RequestId { get; }
        Integer32 ErrorStatus { get; }
        Integer32 ErrorIndex { get; }
        IList<Variable> Variables { get; }
    }

    public sealed class SnmpPdu : ISnmpPdu
    {
        public SnmpPdu(SnmpType typeCode, int requestId, int errorStatus, int errorIndex, IList<Variable> variables)
        {
            TypeCode = typeCode;
            RequestId = new Integer32(requestId);
            ErrorStatus = new Integer32(errorStatus);
            ErrorIndex = new Integer32(errorIndex);
            Variables = (variables ?? new Variable[0]).ToList().AsReadOnly();
        }

        public SnmpType TypeCode { get; }
        public Integer32 RequestId { get; }
        public Integer32 ErrorStatus { get; }
        public Integer32 ErrorIndex { get; }
        public IList<Variable> Variables { get; }
    }

    /// <summary>
    /// A community-based (v1/v2c) message. Everything else (Pdu(), Variables(), RequestId(),
    /// ToBytes(), GetResponse()) is an extension in SnmpMessageExtension, so implementing this
    /// interface only takes these three members.
    /// </summary>
    public interface ISnmpMessage
    {
        VersionCode Version { get; }
        OctetString Community { get; }
        ISnmpPdu Body { get; }
    }

    public abstract class SnmpMessage : ISnmpMessage
    {
        protected SnmpMessage(VersionCode version, OctetString community, ISnmpPdu body)
        {
            if (version != VersionCode.V1 && version != VersionCode.V2)
                throw new SnmpException($"SNMP {version} is not supported: only V1 and V2 (v2c)");
            Version = version;
            Community = community ?? throw new System.ArgumentNullException(nameof(community));
            Body = body;
        }

        public VersionCode Version { get; }
        public OctetString Community { get; }
        public ISnmpPdu Body { get; }

        public override string ToString() => $"{GetType().Name} {Version} request id {Body.RequestId}";
    }

    public sealed class GetRequestMessage : SnmpMessage
    {
        public GetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(version, community, new SnmpPdu(SnmpType.GetRequestPdu, requestId, 0, 0, variables)) { }

        internal GetRequestMessage(VersionCode version, OctetString community, ISnmpPdu body) : base(version, community, body) { }
    }

    public sealed class GetNextRequestMessage : SnmpMessage
    {
        public GetNextRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(version, community, new SnmpPdu(SnmpType.GetNextRequestPdu, requestId, 0, 0, variables)) { }

        internal GetNextRequestMessage(VersionCode version, OctetString community, ISnmpPdu body) : base(version, community, body) { }
    }

    /// <summary>A v2c GETBULK request; only produced by MessageFactory.</summary>
    public sealed class GetBulkRequestMessage : SnmpMessage
    {
        /// <summary>
        /// SharpSnmpLib also gives GetBulkRequestMessage public constructors that take
        /// non-repeaters and max-repetitions; in this stub a GETBULK message can only come from
        /// parsing.
        /// </summary>
        internal GetBulkRequestMessage(VersionCode version, OctetString community, ISnmpPdu body) : base(version, community, body) { }
    }

    public sealed class ResponseMessage : SnmpMessage
    {
        public ResponseMessage(int requestId, VersionCode version, OctetString community, ErrorCode error, int index, IList<Variable> variables)
            : base(version, community, new SnmpPdu(SnmpType.ResponsePdu, requestId, (int)error, index, variables)) { }

        internal ResponseMessage(VersionCode version, OctetString community, ISnmpPdu body) : base(version, community, body) { }

        public ErrorCode ErrorStatus => Body.ErrorStatus.ToErrorCode();
    }

    /// <summary>A report PDU; only produced by MessageFactory.</summary>
    public sealed class ReportMessage : SnmpMessage
    {
        internal ReportMessage(VersionCode version, OctetString community, ISnmpPdu body) : base(version, community, body) { }
    }

    public static class MessageFactory
    {
        /// <summary>
        /// Parses the v1/v2c messages in buffer[index .. index+length). Malformed data, SNMPv3 and
        /// PDUs other than get, getnext, getbulk, response and report throw SnmpException. The
        /// registry (SNMPv3 users) is not used.
        /// </summary>
        public static IList<ISnmpMessage> ParseMessages(byte[] buffer, int index, int length, UserRegistry registry)
        {
            if (buffer == null)
                throw new System.ArgumentNullException(nameof(buffer));
            if (index < 0 || length < 0 || index + length > buffer.Length)
                throw new System.ArgumentOutOfRangeException(nameof(length));
            var result = new List<ISnmpMessage>();
            var pos = index;
            while (pos < index + length)
            {
                var message = Ber.Read(buffer, ref pos, index + length, out var tag);
                if (tag != (byte)SnmpType.Sequence)
                    throw new SnmpException($"an SNMP message is a SEQUENCE, found tag 0x{tag:X2}");
                result.Add(Parse(message));
            }
            return result;
        }

        private static ISnmpMessage Parse(byte[] message)
        {
            var pos = 0;
            var version = (VersionCode)Ber.ToSigned(Ber.Read(message, ref pos, SnmpType.Integer32));
            if (version != VersionCode.V1 && version != VersionCode.V2)
                throw new SnmpException($"SNMP version {version} is not supported");
            var community = new OctetString(Ber.Read(message, ref pos, SnmpType.OctetString));
            var pduBytes = Ber.Read(message, ref pos, message.Length, out var pduTag);
            var type = (SnmpType)pduTag;
            // Set, trap and inform PDUs throw in this stub, while SharpSnmpLib's MessageFactory
            // parses them into their own message types and handles SNMPv3 messages through the
            // registry.
            if (type != SnmpType.GetRequestPdu && type != SnmpType.GetNextRequestPdu && type != SnmpType.GetBulkRequestPdu
                && type != SnmpType.ResponsePdu && type != SnmpType.ReportPdu)
                throw new SnmpException($"unsupported PDU type 0x{pduTag:X2}");

            pos = 0;
            var requestId = (int)Ber.ToSigned(Ber.Read(pduBytes, ref pos, SnmpType.Integer32));
            var errorStatus = (int)Ber.ToSigned(Ber.Read(pduBytes, ref pos, SnmpType.Integer32));
            var errorIndex = (int)Ber.ToSigned(Ber.Read(pduBytes, ref pos, SnmpType.Integer32));
            var bindings = Ber.Read(pduBytes, ref pos, SnmpType.Sequence);
            var variables = new List<Variable>();
            for (var b = 0; b < bindings.Length;)
            {
                var binding = Ber.Read(bindings, ref b, SnmpType.Sequence);
                var p = 0;
                var id = new ObjectIdentifier(Ber.ToOid(Ber.Read(binding, ref p, SnmpType.ObjectIdentifier)));
                var data = Ber.Read(binding, ref p, binding.Length, out var dataTag);
                variables.Add(new Variable(id, Ber.Decode(dataTag, data)));
            }

            var pdu = new SnmpPdu(type, requestId, errorStatus, errorIndex, variables);
            switch (type)
            {
                case SnmpType.GetRequestPdu: return new GetRequestMessage(version, community, pdu);
                case SnmpType.GetNextRequestPdu: return new GetNextRequestMessage(version, community, pdu);
                case SnmpType.GetBulkRequestPdu: return new GetBulkRequestMessage(version, community, pdu);
                case SnmpType.ResponsePdu: return new ResponseMessage(version, community, pdu);
                default: return new ReportMessage(version, community, pdu);
            }
        }
    }
}
