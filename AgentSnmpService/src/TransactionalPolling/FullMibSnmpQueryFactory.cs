using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Agent.SnmpService.Manager.Polling;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Agent.SnmpService.TransactionalPolling
{
    public class FullMibSnmpQueryFactory : ISnmpQueryFactory
    {
        /// <summary>
        /// Keyed by IP, community and port only, so a second Init that differs only in timeout or
        /// version still throws.
        /// </summary>
        private readonly Dictionary<Tuple<IPAddress, string, int>, FullMibSnmpQuery> _dict = new Dictionary<Tuple<IPAddress, string, int>, FullMibSnmpQuery>();
        public void Init(IPAddress ip, string community, int port = 161, int timeout = 32 * 1000, VersionCode version = VersionCode.V1, int globalTimeout = 15 * 60 * 1000)
        {
            var key = Tuple.Create(ip, community, port);
            if (!_dict.ContainsKey(key))
                _dict[key] = new FullMibSnmpQuery(new IPEndPoint(ip, port), community, timeout, version, globalTimeout);
            else
                throw new InvalidOperationException("Already initialized");
        }

        /// <summary>
        /// The timeout and version arguments are ignored here; the walk already ran with the values
        /// given to Init.
        /// </summary>
        public ISnmpQuery Create(IPAddress ip, string community, int port = 161, int timeout = 32 * 1000, VersionCode version = VersionCode.V1)
        {
            var key = Tuple.Create(ip, community, port);
            if (!_dict.ContainsKey(key))
                throw new InvalidOperationException("Not initialized");
            return _dict[key];
        }
    }

    public class FullMibSnmpQuery : ISnmpQuery
    {
        private readonly Dictionary<ObjectIdentifier, FakeSnmpMessage> _state;

        /// <summary>
        /// Holds the exception that ended the walk, or null if it reached the end; the map still
        /// holds every variable read before a failure.
        /// </summary>
        public Exception Exception { get; set; }

        public FullMibSnmpQuery(IPEndPoint ipEndPoint, string community, int timeout, VersionCode version, int globalTimeout)
        {
            var vars = new List<Variable>();
            var res = MessengerExtensions.WalkReliable(version, ipEndPoint, new OctetString(community), new ObjectIdentifier("1.3.6.1"), vars, timeout, WalkMode.Default, globalTimeout);
            Exception = res.Item2;
            _state = vars.ToDictionary(
                r => r.Id,
                r => new FakeSnmpMessage(r));
        }

        public ISnmpMessage Query(ObjectIdentifier oid)
        {
            // Throws KeyNotFoundException for an OID the walk did not return; QueryList handles
            // prefix lookups.
            return _state[oid];
        }

        public List<ISnmpMessage> QueryList(ObjectIdentifier oid)
        {
            return _state.Where(x => x.Key.IsEqualOrChildOf(oid)).Select(x => (ISnmpMessage)x.Value).ToList();
        }
    }

    public static class MessengerExtensions
    {
        private static readonly IdGenerator RequestCounter = new IdGenerator();
        public static Tuple<int, Exception> WalkReliable(VersionCode version, IPEndPoint endpoint, OctetString community, ObjectIdentifier table, IList<Variable> list, int timeout, WalkMode mode, int globalTimeout)
        {
            var start = DateTime.UtcNow;
            if (list == null)
                throw new ArgumentNullException("list");

            var result = 0;
            var seed = new Variable(table);
            var next = seed;
            var rowPrefix = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.1.1.", table);
            var subtreePrefix = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.", table);

            Exception exc = null;
            try
            {
                Variable tmp;
                do
                {
                    if (DateTime.UtcNow - start > TimeSpan.FromMilliseconds(globalTimeout))
                        throw new System.TimeoutException(string.Format("Global mibwalk timeout of {0} reached.", System.TimeSpan.FromMilliseconds(globalTimeout)));

                    tmp = next;
                    // In a do-while, continue jumps to the condition, so the first pass only
                    // fetches the seed's successor without adding the seed itself.
                    if (tmp == seed) // first response
                        continue;

                    if (mode == WalkMode.WithinSubtree)
                        if (!tmp.Id.ToString().StartsWith(subtreePrefix, StringComparison.Ordinal))
                            break;

                    list.Add(tmp);

                    if (tmp.Id.ToString().StartsWith(rowPrefix, StringComparison.Ordinal))
                        ++result;
                }
                while (HasNextFailsafe(version, endpoint, community, tmp, timeout, out next));
            }
            catch (Exception e)
            {
                exc = e;
            }
            // A failure midway leaves the variables already read in list, so the caller gets both
            // the partial list and the exception.
            return Tuple.Create(result, exc);
        }

        private static bool HasNextFailsafe(VersionCode version, IPEndPoint endpoint, OctetString community, Variable seed, int timeout, out Variable next)
        {
            int index = 0;
            // The weights sum to 116, so all attempts together use about the whole timeout; with
            // 32000 ms the coefficient is about 275.9, and the tries get 275, 551, 827, 1379,
            // 2206, 3586 and then 5793 ms four times.
            double[] coefs = { 1, 2, 3, 5, 8, 13, 21, 21, 21, 21 };
            var coef = timeout / coefs.Sum();

            while (true)
            {
                var t = (int)(coefs[index] * coef);
                try
                {
                    return HasNext(version, endpoint, community, seed, t, out next);
                }
                catch (Lextm.SharpSnmpLib.Messaging.TimeoutException)
                {
                    index++;
                    if (index >= coefs.Length)
                        throw;
                }
            }
        }

        private static bool HasNext(VersionCode version, IPEndPoint endpoint, OctetString community, Variable seed, int timeout, out Variable next)
        {
            if (seed == null)
                throw new ArgumentNullException("seed");
            var variables = new List<Variable> { new Variable(seed.Id) };
            var resp = new GetNextRequestMessage(RequestCounter.NextId, version, community, variables)
                .GetResponse(timeout, endpoint)
                .Pdu();
            // NoSuchName (v1) or an endOfMibView value (v2c) ends the walk; any other reply
            // continues from its first variable.
            var isLast = resp.ErrorStatus.ToErrorCode() == ErrorCode.NoSuchName || resp.Variables[0].Data.TypeCode == SnmpType.EndOfMibView;
            if (isLast)
                next = null;
            else
                next = resp.Variables[0];

            return !isLast;
        }
    }
}
