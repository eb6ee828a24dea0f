/*
 * Reads the printer supply table of a device over SNMP and turns each table row into a
 * PrinterSupply. ReadSupplies gets a query from the injected factory and walks every variable
 * under SupplyRoot. It groups those variables by their row suffix and hands each group to
 * ReadSupply, which fills one supply from the column OIDs it recognises. Each supply's colorant
 * index is then resolved against the caller's colorant list. Failures go to the event log and
 * log4net instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Agent.Data.CollectedData;
using Agent.SnmpService.Manager.Polling.Queries;
using log4net;
using Lextm.SharpSnmpLib;

namespace Agent.SnmpService.Manager.Polling
{
    public class MarkerSuppliesQuery
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly EventLog _eventLog;
        private readonly ISnmpQueryFactory _snmpQueryFactory;
        /// <summary>
        /// Subtree walked by ReadSupplies. Its eight components also fix where the row suffix
        /// starts in each returned OID.
        /// </summary>
        protected readonly ObjectIdentifier SupplyRoot = new ObjectIdentifier("1.3.6.1.2.1.43.11");

        /// <summary>
        /// Column OIDs. Each returned variable is routed by which of these it is a child of, and
        /// variables under any other column are ignored.
        /// </summary>
        protected readonly ObjectIdentifier SupplyMarkerIndex = new ObjectIdentifier("1.3.6.1.2.1.43.11.1.1.2");
        protected readonly ObjectIdentifier SupplyColorantIndex = new ObjectIdentifier("1.3.6.1.2.1.43.11.1.1.3");
        protected readonly ObjectIdentifier SupplyClassIndex = new ObjectIdentifier("1.3.6.1.2.1.43.11.1.1.4");
        protected readonly ObjectIdentifier SupplyType = new ObjectIdentifier("1.3.6.1.2.1.43.11.1.1.5");
        protected readonly ObjectIdentifier SupplyDescription = new ObjectIdentifier("1.3.6.1.2.1.43.11.1.1.6");
        protected readonly ObjectIdentifier SupplyUnits = new ObjectIdentifier("1.3.6.1.2.1.43.11.1.1.7");
        protected readonly ObjectIdentifier SupplyMaxCapacity = new ObjectIdentifier("1.3.6.1.2.1.43.11.1.1.8");
        protected readonly ObjectIdentifier SupplyLevel = new ObjectIdentifier("1.3.6.1.2.1.43.11.1.1.9");

        public MarkerSuppliesQuery(EventLog eventLog, ISnmpQueryFactory snmpQueryFactory)
        {
            _eventLog = eventLog;
            _snmpQueryFactory = snmpQueryFactory;
        }

        public PrinterSupply ReadSupply(IGrouping<string, Variable> variables)
        {
            var supply = new PrinterSupply();
            var vars = variables.ToList();


            // Index is the component at position 12 of the first variable's OID, which is the
            // second component after the column number. For 1.3.6.1.2.1.43.11.1.1.9.1.3 that is 3.
            // An OID with 12 or fewer components gives 0 through FirstOrDefault.
            supply.Index = (int)vars.First().Id
                .ToNumerical().Skip(12)
                .FirstOrDefault();

            foreach (var variable in vars)
            {
                // Each variable is parsed on its own. A value of an unexpected type makes its cast
                // throw, which is logged here, and only that field keeps its default while the
                // rest of the row is still read.
                try
                {
                    var oid = variable.Id;
                    if (oid.IsChildOf(SupplyMarkerIndex))
                    {
                        supply.MarkerIndex = ((Integer32)variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(SupplyColorantIndex))
                    {
                        supply.ColorantIndex = ((Integer32)variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(SupplyClassIndex))
                    {
                        supply.Class = ((Integer32)variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(SupplyType))
                    {
                        supply.Type = ((Integer32)variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(SupplyDescription))
                    {
                        supply.Description = ((OctetString)variable.Data).ToString(System.Text.Encoding.ASCII);
                    }
                    else if (oid.IsChildOf(SupplyUnits))
                    {
                        supply.Units = ((Integer32)variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(SupplyMaxCapacity))
                    {
                        supply.MaxCapacity = ((Integer32)variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(SupplyLevel))
                    {
                        supply.Level = ((Integer32)variable.Data).ToInt32();
                    }
                }
                catch (Exception ex)
                {
                    _eventLog.EventWarning("Supplies", type: "System",
                        text: $"Error reading printer supplies: {ex.Message}");
                    Log.Error($"Error reading supply ", ex);
                }

            }
            return supply;
        }

        public List<PrinterSupply> ReadSupplies(PrinterPollResult printer, List<PrinterMarkerColorant> colorants)
        {
            try
            {
                // Only address and community are given, so port, timeout and version come from
                // Create's optional parameters.
                var query = _snmpQueryFactory.Create(printer.IpAddress, printer.Community);

                var root = SupplyRoot.ToNumerical();
                // Skipping root.Length + 3 = 11 components drops the root, entry and column parts
                // and leaves the row suffix. For example, ...43.11.1.1.9.1.3 and
                // ...43.11.1.1.6.1.3 both get key "1.3", so every column of one row lands in one
                // group.
                var variables = query.QueryList(SupplyRoot).Select(o => o.Pdu().Variables[0])
                    .Select(v => new
                    {
                        Group = v.Id.ToNumerical().Skip(root.Length + 3).ToArray(),
                        Var = v
                    })
                    .GroupBy(k => string.Join(".", k.Group), k => k.Var);

                var supplies = new List<PrinterSupply>();
                supplies.AddRange(variables.Select(ReadSupply));
                foreach (var supply in supplies)
                {
                    Log.Debug($"Supply {supply.Description} + {supply.ColorantIndex}");
                    // ColorantIndex is 1-based into colorants: 2 maps to colorants[1]. A value of
                    // zero, a negative value or one above colorants.Count leaves ColorantValue
                    // unset.
                    if (supply.ColorantIndex > 0 && supply.ColorantIndex <= colorants.Count)
                    {
                        supply.ColorantValue = colorants[supply.ColorantIndex - 1].Value;
                    }
                }

                return supplies;
            }
            catch (Exception ex)
            {
                // Any failure in the walk or in the colorant step is logged here and falls through
                // to the empty list below, the same result as a printer reporting no supplies.
                _eventLog.EventWarning("Supplies", type: "System", text: $"Error querying printer supplies: {ex.Message}");
                Log.Error($"Error querying supplies", ex);
            }

            return new List<PrinterSupply>();
        }
    }
}
