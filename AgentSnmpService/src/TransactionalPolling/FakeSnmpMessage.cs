using System.Collections.Generic;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Agent.SnmpService.TransactionalPolling
{
    /// <summary>
    /// A value of the full-MIB snapshot dressed as the response to a GET of it, so the standard
    /// queries read the snapshot as they read a device.
    /// </summary>
    public class FakeSnmpMessage : ISnmpMessage
    {
        public FakeSnmpMessage(Variable variable)
        {
            Body = new SnmpPdu(SnmpType.ResponsePdu, 0, 0, 0, new List<Variable> { variable });
        }

        public VersionCode Version => VersionCode.V1;

        public OctetString Community { get; } = new OctetString(string.Empty);

        public ISnmpPdu Body { get; }
    }
}
