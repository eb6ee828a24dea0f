// Stand-in for a network printer: an SNMP v1/v2c agent that answers GET, GETNEXT and GETBULK
// (v2c) from a data file, so that any printer can be described in data.
//
// Usage: StandInPrinter <data file> <address> [port=161] [community=public]
// Data file: one "OID TYPE VALUE" per line, in walk order; '#' starts a comment line.
// TYPE: INTEGER, STRING, Hex-STRING, OID, Counter32, Counter64, Gauge32, Timeticks, IpAddress, Null.
// sysUpTime.0 (1.3.6.1.2.1.1.3.0) counts on from its file value while the stand-in runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;

namespace StandInPrinter
{
    public static class Program
    {
        private const int MaxResponseBytes = 65000;
        private static readonly ObjectIdentifier SysUpTime = new ObjectIdentifier("1.3.6.1.2.1.1.3.0");
        private static readonly DateTime Started = DateTime.UtcNow;
        private static ObjectIdentifier[] _ids;
        private static ISnmpData[] _values;

        public static int Main(string[] args)
        {
            if (args.Length < 2 || args.Length > 4)
            {
                Console.Error.WriteLine("usage: StandInPrinter <data file> <address> [port=161] [community=public]");
                return 2;
            }
            try
            {
                Load(args[0]);
            }
            catch (Exception e) when (e is IOException || e is FormatException || e is ArgumentException || e is UnauthorizedAccessException)
            {
                Console.Error.WriteLine($"cannot load {args[0]}: {e.Message}");
                return 1;
            }
            var endpoint = new IPEndPoint(IPAddress.Parse(args[1]), args.Length > 2 ? int.Parse(args[2], CultureInfo.InvariantCulture) : 161);
            var community = args.Length > 3 ? args[3] : "public";

            using (var socket = new Socket(endpoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Bind(endpoint);
                Console.WriteLine($"{Time()} stand-in printer {Path.GetFileName(args[0])}: {_ids.Length} OIDs on udp {endpoint}, community '{community}'");
                var buffer = new byte[65536];
                while (true)
                {
                    EndPoint remote = new IPEndPoint(endpoint.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                    int count;
                    try
                    {
                        count = socket.ReceiveFrom(buffer, ref remote);
                    }
                    catch (SocketException e)
                    {
                        Console.WriteLine($"{Time()} receive error: {e.SocketErrorCode}");
                        continue;
                    }
                    IList<ISnmpMessage> messages;
                    try
                    {
                        messages = MessageFactory.ParseMessages(buffer, 0, count, new UserRegistry());
                    }
                    catch (SnmpException e)
                    {
                        Console.WriteLine($"{Time()} {remote} ignored {count} bytes: {e.Message}");
                        continue;
                    }
                    foreach (var request in messages)
                    {
                        var response = Answer(request, community, out var note);
                        Console.WriteLine($"{Time()} {remote} {request.Version} {Name(request.Pdu().TypeCode)} {Describe(request.Variables())} -> {note}");
                        if (response != null)
                            socket.SendTo(response.ToBytes(), remote);
                    }
                }
            }
        }

        private static string Time() => DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);

        private static string Name(SnmpType type) => type.ToString().Replace("RequestPdu", string.Empty).Replace("Pdu", string.Empty);

        private static string Describe(IList<Variable> variables) =>
            variables.Count == 0 ? "(none)" : variables[0].Id.ToStringWithoutLeadingDot() + (variables.Count > 1 ? $" +{variables.Count - 1}" : string.Empty);

        /// <summary>Builds the response, or null when the request is not answered (wrong community, not a request).</summary>
        private static ISnmpMessage Answer(ISnmpMessage request, string community, out string note)
        {
            if (request.Community.ToString(Encoding.UTF8) != community)
            {
                note = "wrong community, ignored";
                return null;
            }
            var pdu = request.Pdu();
            var v1 = request.Version == VersionCode.V1;
            var variables = new List<Variable>();
            // Any other PDU, a SetRequest included, gets no response at all, whereas a standard
            // SNMP agent answers a SetRequest with a Response, either setting the value or
            // reporting an error.
            switch (pdu.TypeCode)
            {
                case SnmpType.GetRequestPdu:
                case SnmpType.GetNextRequestPdu:
                    var next = pdu.TypeCode == SnmpType.GetNextRequestPdu;
                    for (var i = 0; i < pdu.Variables.Count; i++)
                    {
                        var id = pdu.Variables[i].Id;
                        var found = next ? Next(id) : Get(id);
                        if (found == null && v1)
                            return Error(request, ErrorCode.NoSuchName, i + 1, out note);
                        variables.Add(found ?? new Variable(id, next ? (ISnmpData)new EndOfMibView() : Missing(id)));
                    }
                    break;
                case SnmpType.GetBulkRequestPdu when !v1:
                    variables = Bulk(pdu.Variables, Math.Max(0, pdu.ErrorStatus.ToInt32()), Math.Max(0, pdu.ErrorIndex.ToInt32()));
                    break;
                default:
                    note = "not a supported request, ignored";
                    return null;
            }

            var response = new ResponseMessage(pdu.RequestId.ToInt32(), request.Version, request.Community, ErrorCode.NoError, 0, variables);
            while (response.ToBytes().Length > MaxResponseBytes)
            {
                if (pdu.TypeCode != SnmpType.GetBulkRequestPdu)
                    return Error(request, ErrorCode.TooBig, 0, out note);
                variables = variables.Take(variables.Count * 3 / 4).ToList();
                response = new ResponseMessage(pdu.RequestId.ToInt32(), request.Version, request.Community, ErrorCode.NoError, 0, variables);
            }
            note = variables.Count == 0 ? "NoError" : variables.Count == 1
                ? $"{variables[0].Id.ToStringWithoutLeadingDot()} {variables[0].Data.TypeCode}: {variables[0].Data}"
                : $"{variables.Count} variables, last {variables[variables.Count - 1].Id.ToStringWithoutLeadingDot()}";
            return response;
        }

        /// <summary>An error response: error-status and index, with the request's variable bindings.</summary>
        private static ISnmpMessage Error(ISnmpMessage request, ErrorCode error, int index, out string note)
        {
            note = $"{error} (index {index})";
            return new ResponseMessage(request.RequestId(), request.Version, request.Community, error, index, request.Variables());
        }

        /// <summary>RFC 3416 4.2.3: non-repeaters get one GETNEXT each, the rest up to maxRepetitions each, interleaved.</summary>
        private static List<Variable> Bulk(IList<Variable> requested, int nonRepeaters, int maxRepetitions)
        {
            var result = new List<Variable>();
            nonRepeaters = Math.Min(nonRepeaters, requested.Count);
            for (var i = 0; i < nonRepeaters; i++)
                result.Add(Next(requested[i].Id) ?? new Variable(requested[i].Id, new EndOfMibView()));
            var current = requested.Skip(nonRepeaters).Select(v => v.Id).ToList();
            for (var r = 0; r < Math.Min(maxRepetitions, 5000) && current.Count > 0; r++)
            {
                var allEnded = true;
                for (var i = 0; i < current.Count; i++)
                {
                    var found = Next(current[i]);
                    result.Add(found ?? new Variable(current[i], new EndOfMibView()));
                    if (found != null)
                    {
                        current[i] = found.Id;
                        allEnded = false;
                    }
                }
                if (allEnded)
                    break;
            }
            return result;
        }

        private static Variable Get(ObjectIdentifier id)
        {
            var index = Array.BinarySearch(_ids, id);
            return index >= 0 ? At(index) : null;
        }

        private static Variable Next(ObjectIdentifier id)
        {
            var index = Array.BinarySearch(_ids, id);
            index = index >= 0 ? index + 1 : ~index;
            return index < _ids.Length ? At(index) : null;
        }

        /// <summary>
        /// Only sysUpTime.0 moves; every other value stays as loaded, so page counters do not rise
        /// as they do on a printer that is printing.
        /// </summary>
        private static Variable At(int index)
        {
            if (_ids[index] == SysUpTime && _values[index] is TimeTicks start)
                return new Variable(SysUpTime, new TimeTicks(unchecked(start.ToUInt32() + (uint)((DateTime.UtcNow - Started).Ticks / 100000))));
            return new Variable(_ids[index], _values[index]);
        }

        /// <summary>noSuchInstance when other instances of the same column exist, else noSuchObject.</summary>
        private static ISnmpData Missing(ObjectIdentifier id)
        {
            var arcs = id.ToNumerical();
            if (arcs.Length > 2)
            {
                var parent = arcs.Take(arcs.Length - 1).ToArray();
                var next = Next(new ObjectIdentifier(parent));
                if (next != null && next.Id.ToNumerical().Take(parent.Length).SequenceEqual(parent))
                    return new NoSuchInstance();
            }
            return new NoSuchObject();
        }

        private static void Load(string path)
        {
            var entries = new SortedDictionary<ObjectIdentifier, ISnmpData>();
            var number = 0;
            foreach (var raw in File.ReadAllLines(path))
            {
                number++;
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                    continue;
                var parts = line.Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    var id = new ObjectIdentifier(parts[0]);
                    if (parts.Length < 2)
                        throw new FormatException("missing TYPE");
                    if (entries.ContainsKey(id))
                        throw new FormatException($"{parts[0]} appears twice");
                    entries.Add(id, Parse(parts[1], parts.Length > 2 ? parts[2].Trim() : string.Empty));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                {
                    throw new FormatException($"line {number}: {e.Message}", e);
                }
            }
            _ids = entries.Keys.ToArray();
            _values = entries.Values.ToArray();
        }

        private static ISnmpData Parse(string type, string value)
        {
            var invariant = CultureInfo.InvariantCulture;
            switch (type.ToUpperInvariant())
            {
                case "INTEGER": return new Integer32(int.Parse(value, NumberStyles.AllowLeadingSign, invariant));
                case "STRING":
                    if (value.Length >= 2 && value.StartsWith("\"", StringComparison.Ordinal) && value.EndsWith("\"", StringComparison.Ordinal))
                        value = value.Substring(1, value.Length - 2).Replace("\\\"", "\"");
                    return new OctetString(value);
                case "HEX-STRING":
                    var hex = new string(value.Where(Uri.IsHexDigit).ToArray());
                    if (hex.Length % 2 != 0)
                        throw new FormatException($"odd number of hex digits in '{value}'");
                    return new OctetString(Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray());
                case "OID": return new ObjectIdentifier(value);
                case "COUNTER32": return new Counter32(uint.Parse(value, invariant));
                case "COUNTER64": return new Counter64(ulong.Parse(value, invariant));
                case "GAUGE32": return new Gauge32(uint.Parse(value, invariant));
                case "TIMETICKS": return new TimeTicks(uint.Parse(value, invariant));
                case "IPADDRESS": return new IP(IPAddress.Parse(value));
                case "NULL": return new Null();
                default: throw new FormatException($"unknown TYPE '{type}'");
            }
        }
    }
}
