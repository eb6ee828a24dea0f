using System.Net;
using System.Reflection;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using log4net;

namespace Agent.SnmpService.Manager.Discoverer
{
    /// <summary>
    /// Parses one datagram. It is valid for the first message that is a response PDU with no error,
    /// and that message's first variable and request id are kept. Otherwise Valid is false,
    /// Variable is null and RequestId is 0.
    /// </summary>
    public struct SnmpDiscoveryResponse
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public readonly IPEndPoint Ip;
        public readonly bool Valid;
        public readonly int RequestId;
        public readonly Variable Variable;
        public readonly ReportMessage Report;

        public SnmpDiscoveryResponse(IPEndPoint ip, byte[] data)
        {
            Ip = ip;
            Report = null;
            foreach (ISnmpMessage message in MessageFactory.ParseMessages(data, 0, data.Length, new UserRegistry()))
            {
                bool validMessage = true;

                // A report is kept even though it never counts as valid, and later messages in the
                // same datagram can still set Valid.
                if (message.Pdu().TypeCode == SnmpType.ReportPdu)
                {
                    Report = (ReportMessage)message;
                    if (Report.Pdu().ErrorStatus.ToErrorCode() != ErrorCode.NoError)
                    {
                        Log.Debug(string.Format("Error: {0}", Report.Pdu().ErrorStatus.ToErrorCode()));
                        Valid = false;
                    }
                }

                if (message.Pdu().TypeCode != SnmpType.ResponsePdu)
                {
                    Log.Debug(string.Format("Wrong type code: {0}", message.Pdu().TypeCode));
                    validMessage = false;
                }
                var response = message as ResponseMessage;
                if (response == null)
                {
                    continue;
                }
                if (response.ErrorStatus != ErrorCode.NoError)
                {
                    Log.Debug(string.Format("Error status: {0}", response.ErrorStatus));
                    validMessage = false;
                }

                if (validMessage)
                {
                    Valid = true;
                    Variable = response.Variables()[0];
                    RequestId = response.RequestId();
                    return;
                }
            }
            // Also reached for an empty datagram or one with no qualifying message.
            Log.Debug("Response message was not parsed");
            Valid = false;
            Variable = null;
            RequestId = 0;
        }
    }
}
