/*
 * Reads a printer's colorant table over SNMP and builds one PrinterMarkerColorant per table row.
 * ReadColorants walks every variable under ColorantRoot through a query from the injected factory.
 * It groups the variables by the row index that follows the column number and passes each group to
 * ReadColorant, which picks the marker index and name by column. Errors go to the event log and
 * log4net instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Agent.Data.CollectedData;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Agent.SnmpService.Manager.Polling
{
    using log4net;

    public class MarkerColorantsQuery
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly EventLog _eventLog;
        private readonly ISnmpQueryFactory _snmpQueryFactory;
        protected readonly ObjectIdentifier MarkerProcessColorants = new ObjectIdentifier("1.3.6.1.2.1.43.10.2.1.6.1");

        /// <summary>
        /// Marker Index value that points to the marker entry for this colorant.
        /// </summary>
        protected readonly ObjectIdentifier ColorantMarkerIndex = new ObjectIdentifier("1.3.6.1.2.1.43.12.1.1.2");

        /// <summary>
        /// The descriptive name of the supply colorant, e.g., 'magenta'.
        /// </summary>
        protected readonly ObjectIdentifier ColorantValue = new ObjectIdentifier("1.3.6.1.2.1.43.12.1.1.4");
        protected readonly ObjectIdentifier ColorantRoot = new ObjectIdentifier("1.3.6.1.2.1.43.12");

        public MarkerColorantsQuery(EventLog eventLog, ISnmpQueryFactory snmpQueryFactory)
        {
            _eventLog = eventLog;
            _snmpQueryFactory = snmpQueryFactory;
        }

        public List<PrinterMarkerColorant> ReadColorants(PrinterPollResult printer)
        {
            var result = new List<PrinterMarkerColorant>();

            try
            {
                var manager = _snmpQueryFactory.Create(printer.IpAddress, printer.Community);

                var root = this.ColorantRoot.ToNumerical();

                var queryFromRoot = manager
                    .QueryList(this.ColorantRoot);

                foreach (var message in queryFromRoot)
                {
                    Log.Debug(string.Format("Colorant oid {0} value {1}", message.Pdu().Variables[0].Id, message.Pdu().Variables[0].Data));
                }

                // Skipping root.Length + 3 drops the root and the three arcs after it, leaving the
                // row index as the key. For example, in 1.3.6.1.2.1.43.12.1.1.4.1.2 the root has 8
                // arcs, so 11 are skipped and the key is "1.2". The name column and the marker
                // index column of that row share this key and land in one group.
                var output = queryFromRoot
                    .Select(o => o.Pdu().Variables[0])
                    .Select(v => new { Key = v.Id.ToNumerical().Skip(root.Length + 3).ToArray(), Var = v })
                    .GroupBy(k => string.Join(".", k.Key), k => k.Var);

                result.AddRange(output.Select(this.ReadColorant).ToList());
            }
            catch (Exception ex)
            {
                // Any failure, including one from the factory or the walk, returns an empty list,
                // because AddRange runs only after every row has been read.
                _eventLog.EventWarning("Colorants", "System", null, string.Format("Error querying printer colorants: {0}", ex.Message));
                Log.Error("Error querying colorants", ex);
            }

            return result;
        }

        protected PrinterMarkerColorant ReadColorant(IGrouping<string, Variable> variables)
        {
            var result = new PrinterMarkerColorant();

            // Each variable has its own try, so a value of an unexpected type is logged and
            // skipped while the rest of the row is still read. A column missing from the row
            // leaves its property at the default.
            foreach (var variable in variables.ToList())
            {
                try
                {
                    var id = variable.Id;

                    // IsChildOf needs a strictly longer OID, so only instances under the column
                    // match, not the column OID itself.
                    if (id.IsChildOf(ColorantMarkerIndex))
                    {
                        result.MarkerIndex = ((Integer32)variable.Data).ToInt32();
                    }
                    else if (id.IsChildOf(ColorantValue))
                    {
                        result.Value = ((OctetString)variable.Data).ToString(System.Text.Encoding.ASCII);
                    }
                }
                catch (Exception ex)
                {
                    _eventLog.EventWarning("Colorants", "System", null, string.Format("Error reading printer colorants: {0}", ex.Message));
                    Log.Error("Error reading colorants ", ex);
                }
            }

            return result;
        }
    }
}
