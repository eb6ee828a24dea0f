// Stand-in for Lextm.SharpSnmpLib (a small working replacement written for this project).
using System.Collections.Generic;
using System.Linq;
using Lextm.SharpSnmpLib.Messaging;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// Accessors of a message. In this namespace (not Messaging) because callers that import only
    /// Lextm.SharpSnmpLib call Pdu(); GetResponse() is in Messaging.MessagingExtension.
    /// </summary>
    public static class SnmpMessageExtension
    {
        public static ISnmpPdu Pdu(this ISnmpMessage message) => message.Body;

        public static IList<Variable> Variables(this ISnmpMessage message) => message.Body.Variables;

        public static int RequestId(this ISnmpMessage message) => message.Body.RequestId.ToInt32();

        /// <summary>SEQUENCE { version, community, PDU [tag] { request-id, error-status, error-index, varbinds } }.</summary>
        public static byte[] ToBytes(this ISnmpMessage message)
        {
            var pdu = message.Body;
            var bindings = Ber.Constructed((byte)SnmpType.Sequence, pdu.Variables.Select(v => v.ToBytes()));
            var pduBytes = Ber.Constructed((byte)pdu.TypeCode,
                new[] { pdu.RequestId.ToBytes(), pdu.ErrorStatus.ToBytes(), pdu.ErrorIndex.ToBytes(), bindings });
            return Ber.Constructed((byte)SnmpType.Sequence,
                new[] { new Integer32((int)message.Version).ToBytes(), message.Community.ToBytes(), pduBytes });
        }
    }
}
