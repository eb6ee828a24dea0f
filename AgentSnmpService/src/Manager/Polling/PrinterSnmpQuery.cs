/*
 * Runs SNMP Get and GetNext requests against one device and records the byte size of every request
 * and reply in a statistics object. Instances come from the nested PrinterQueryFactory, which
 * fixes address, community, port, timeout and version and passes on its own statistics object.
 * Query sends a single Get. QueryList walks a subtree by chaining GetNext calls, feeding each
 * returned variable back in as the next request until a reply falls outside the subtree. An error
 * status in a reply becomes an SnmpException that propagates to the caller.
 */
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using Agent.SnmpService.Manager.Polling;
using Agent.SnmpService.Manager.Polling.Queries;
using Agent.SnmpService.TransactionalPolling;
using log4net;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Agent.SnmpService.Manager.Polling
{
    public class PrinterSnmpQuery : ISnmpQuery
    {
        /// <summary>
        /// Every query this factory creates reports into the same IQueryStatistics instance that
        /// was given to the factory.
        /// </summary>
        public class PrinterQueryFactory : ISnmpQueryFactory
        {
            private readonly IQueryStatistics _queryStatistics;

            public PrinterQueryFactory(IQueryStatistics queryStatistics)
            {
                _queryStatistics = queryStatistics;
            }

            public ISnmpQuery Create(IPAddress ip, string community, int port = 161, int timeout = 2500, VersionCode version = VersionCode.V1)
            {
                return new PrinterSnmpQuery(ip, community, port, timeout, version, _queryStatistics);
            }
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IQueryStatistics _queryStatistics;
        private readonly IPAddress _ip;
        private readonly int _port;
        private readonly int _timeout;
        private readonly string _community;
        private readonly VersionCode _version;

        /// <summary>
        /// Protected, so outside code obtains instances through PrinterQueryFactory or a subclass.
        /// </summary>
        protected PrinterSnmpQuery(IPAddress ip, string community, int port = 161, int timeout = 2500, VersionCode version = VersionCode.V1, IQueryStatistics queryStatistics = null)
        {
            _ip = ip;
            _port = port;
            _timeout = timeout;
            _community = community;
            _version = version;
            _queryStatistics = queryStatistics;
        }

        public ISnmpMessage Query(ObjectIdentifier oid)
        {
            Log.Debug($"Querying {_ip} {oid}");
            return Get(new Variable(oid));
        }

        public List<ISnmpMessage> QueryList(ObjectIdentifier oid)
        {
            Log.Debug($"Querying list {_ip} {oid}");
            var result = new List<ISnmpMessage>();
            var valid = true;
            var nextOid = new Variable(oid);

            // Each step asks for the successor of the last returned variable. The loop stops at
            // the first OID that is neither the root nor below it, and that reply is not added. An
            // exception from GetNext ends the walk and discards the replies gathered so far.
            do
            {
                var response = GetNext(nextOid);
                // Only the first variable is checked, since each request carries exactly one.
                var returnedVar = response.Pdu().Variables[0];
                valid = returnedVar.Id.IsEqualOrChildOf(oid);

                if (valid)
                {
                    result.Add(response);
                    nextOid = returnedVar;
                }
            } while (valid);

            return result;
        }

        private ISnmpMessage GetNext(params Variable[] variablesToGet)
        {
            var baseEndpoint = new IPEndPoint(_ip, _port);
            GetNextRequestMessage requestMessage = null;
            ISnmpMessage replyMessage = null;
            try
            {
                // The request ID is always 1, and the community string is sent as an OctetString.
                requestMessage = new GetNextRequestMessage(1, _version, new OctetString(_community), variablesToGet);
                Log.Debug($"{requestMessage} [{requestMessage.Variables().FormatVariables(";")}] -> {_ip}:{_port}");
                replyMessage = SharpSnmpLibRetry.GetResponseWithRetry(requestMessage, _timeout, baseEndpoint, 4);
                Log.Debug($"{_ip}:{_port} -> Received [{replyMessage.FormatVariables(";")}]");
                var errorCode = replyMessage.Pdu().ErrorStatus.ToErrorCode();
                // A reply that arrives but carries an error status is turned into an exception
                // whose message lists the reply's variables.
                if (errorCode != ErrorCode.NoError)
                {
                    throw new SnmpException($"SNMP Query for {replyMessage.FormatVariables(";")} returned error: {errorCode}");
                }
            }
            finally
            {
                // The finally block runs on both success and failure, so a reply with an error
                // status is still counted before the exception leaves. Each side is counted only
                // if its message was actually created.
                if (requestMessage != null)
                {
                    _queryStatistics.AddSentPacket(requestMessage.ToBytes().Length);
                }
                if (replyMessage != null)
                {
                    _queryStatistics.AddReceivedPacket(replyMessage.ToBytes().Length);
                }
            }
            return replyMessage;
        }

        private ISnmpMessage Get(params Variable[] variablesToGet)
        {
            var baseEndpoint = new IPEndPoint(_ip, _port);
            GetRequestMessage requestMessage = null;
            ISnmpMessage replyMessage = null;

            try
            {
                requestMessage = new GetRequestMessage(1, _version, new OctetString(_community), variablesToGet);
                Log.Debug($"{requestMessage} [{requestMessage.Variables().FormatVariables(";")}] -> {_ip}:{_port}");
                replyMessage = SharpSnmpLibRetry.GetResponseWithRetry(requestMessage, _timeout, baseEndpoint, 4);
                Log.Debug($"{_ip}:{_port} -> Received [{replyMessage.FormatVariables(";")}]");
                var errorCode = replyMessage.Pdu().ErrorStatus.ToErrorCode();
                if (errorCode != ErrorCode.NoError)
                {
                    // Unlike GetNext, this message names the requested variables rather than the
                    // reply's.
                    throw new SnmpException($"SNMP Query for {variablesToGet.FormatVariables(";")} returned error: {errorCode}");
                }
            }
            finally
            {
                if (requestMessage != null)
                {
                    _queryStatistics.AddSentPacket(requestMessage.ToBytes().Length);
                }
                if (replyMessage != null)
                {
                    _queryStatistics.AddReceivedPacket(replyMessage.ToBytes().Length);
                }
            }
            return replyMessage;
        }
    }
}
