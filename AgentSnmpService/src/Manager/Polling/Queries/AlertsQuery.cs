/*
 * Reads the printer alert table and the device uptime over SNMP and stores both on a
 * PrinterPollResult. Update walks every variable under AlertsRoot through a query from the
 * injected factory and groups the variables by row suffix. ReadAlert builds one PrinterAlert per
 * group, and sysUpTime is then fetched with a separate Get. Errors are written to the event log
 * and log4net instead of being thrown. The remaining Get helpers each issue one Get on a column
 * OID and log the outcome as an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Agent.Data.CollectedData;
using log4net;
using Lextm.SharpSnmpLib;

namespace Agent.SnmpService.Manager.Polling.Queries
{
    public class AlertsQuery : IPollQuery
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ISnmpQueryFactory _snmpQueryFactory;
        private readonly EventLog _eventLog;

        protected readonly ObjectIdentifier AlertsRoot = new ObjectIdentifier("1.3.6.1.2.1.43.18");
        private ObjectIdentifier AlertSeverityLevel = new ObjectIdentifier("1.3.6.1.2.1.43.18.1.1.2");
        private ObjectIdentifier AlertTrainingLevel = new ObjectIdentifier("1.3.6.1.2.1.43.18.1.1.3");
        private ObjectIdentifier AlertGroup = new ObjectIdentifier("1.3.6.1.2.1.43.18.1.1.4");
        private ObjectIdentifier AlertGroupIndex = new ObjectIdentifier("1.3.6.1.2.1.43.18.1.1.5");
        private ObjectIdentifier AlertLocation = new ObjectIdentifier("1.3.6.1.2.1.43.18.1.1.6");
        private ObjectIdentifier AlertCode = new ObjectIdentifier("1.3.6.1.2.1.43.18.1.1.7");
        private ObjectIdentifier AlertDescription = new ObjectIdentifier("1.3.6.1.2.1.43.18.1.1.8");
        private ObjectIdentifier AlertTime = new ObjectIdentifier("1.3.6.1.2.1.43.18.1.1.9");
        /// <summary>
        /// The sysUpTime.0 instance, which is read with a plain Get rather than through the table
        /// walk.
        /// </summary>
        private ObjectIdentifier SysUpTimeCount = new ObjectIdentifier("1.3.6.1.2.1.1.3.0");

        public AlertsQuery(ISnmpQueryFactory snmpQueryFactory, EventLog eventLog)
        {
            _snmpQueryFactory = snmpQueryFactory;
            _eventLog = eventLog;
        }

        /// <summary>
        /// Fills one alert from the variables of one table row. Variables under columns not listed
        /// here only update AlertIndex.
        /// </summary>
        private PrinterAlert ReadAlert(IGrouping<string, Variable> variables)
        {
            var alert = new PrinterAlert();

            var vars = variables.ToList();
            foreach (var variable in vars)
            {
                try
                {
                    var oid = variable.Id;

                    // AlertIndex is the last OID component and is set before the column test, so a
                    // later cast failure does not undo it. All variables in a group share the row
                    // suffix, so every pass sets the same value: for 1.3.6.1.2.1.43.18.1.1.8.1.5
                    // it is 5.
                    alert.AlertIndex = (int)oid.ToNumerical()[oid.ToNumerical().Length - 1];

                    if (oid.IsChildOf(AlertSeverityLevel))
                    {
                        alert.SeverityLevel = ((Integer32) variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(AlertTrainingLevel))
                    {
                        alert.TrainingLevel = ((Integer32) variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(AlertGroup))
                    {
                        alert.AlertGroup = ((Integer32) variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(AlertGroupIndex))
                    {
                        alert.AlertGroupIndex = ((Integer32) variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(AlertLocation))
                    {
                        alert.AlertLocation = ((Integer32) variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(AlertCode))
                    {
                        alert.AlertCode = ((Integer32) variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(AlertDescription))
                    {
                        alert.Description = ((OctetString) variable.Data).ToString(System.Text.Encoding.ASCII);
                    }
                    else if (oid.IsChildOf(AlertTime))
                    {
                        // AlertTime is read as Integer32 first. If that cast fails, it is read as
                        // TimeTicks instead, so either encoding is accepted. Any other type makes
                        // the second cast throw into the outer handler.
                        try
                        {
                            alert.AlertTime = ((Integer32)variable.Data).ToInt32();
                        }
                        catch (Exception)
                        {
                            alert.AlertTime = ((TimeTicks) variable.Data).ToUInt32();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one variable is logged, and the rest of the row is still read,
                    // leaving that field at its default.
                    _eventLog.EventWarning("Supplies", type: "System",
                        text: $"Error reading printer supplies: {ex.Message}");
                    Log.Error($"Error reading supply ", ex);
                }

            }

            return alert;
        }

        public bool Update(PrinterPollResult printer)
        {
            try
            {
                // Port, timeout and version come from Create's optional parameters.
                var query = _snmpQueryFactory.Create(printer.IpAddress, printer.Community);

                var root = AlertsRoot.ToNumerical();
                // Skipping root.Length + 3 = 11 components leaves the row suffix. For
                // 1.3.6.1.2.1.43.18.1.1.2.1.5 the key is "1.5", shared by every column of that
                // alert.
                var variables = query.QueryList(AlertsRoot).Select(o => o.Pdu().Variables[0])
                    .Select(v => new
                    {
                        Group = v.Id.ToNumerical().Skip(root.Length + 3).ToArray(),
                        Var = v
                    })
                    .GroupBy(k => string.Join(".", k.Group), k => k.Var);

                var alerts = new List<PrinterAlert>();
                alerts.AddRange(variables.Select(ReadAlert));


                // Uptime is fetched after the walk and becomes null if that Get fails. The alert
                // list is still stored in that case.
                printer.SysUptime = GetSysUpTimeCount(query);
                printer.Alerts = alerts;
            }
            catch (Exception ex)
            {
                // If the walk throws, neither SysUptime nor Alerts is assigned, so the result
                // keeps whatever values it held before. The method returns true either way.
                _eventLog.EventWarning("Alerts", type: "System",
                           text: $"Error querying alerts: {ex.Message}");
                Log.Error($"Error querying alerts", ex);
            }

            return true;
        }

        /// <summary>
        /// Reads the value as TimeTicks and widens the unsigned 32-bit count to long. A success
        /// event records the value, and any failure logs a warning and yields null.
        /// </summary>
        private long? GetSysUpTimeCount(ISnmpQuery query)
        {
            try
            {
                var response = query.Query(SysUpTimeCount);
                var sysUpTime = response.Pdu().Variables[0].Data;
                var sysUpTimeInt = ((TimeTicks)sysUpTime).ToUInt32();
                _eventLog.EventSuccess("SysUpTimeCount", type: "System", id: SysUpTimeCount,
                    text: $"Value is {sysUpTimeInt}");
                return sysUpTimeInt;
            }
            catch (Exception ex)
            {
                _eventLog.EventWarning("SysUpTimeCount", type: "System", id: SysUpTimeCount, text: $"Error querying SysUpTimeCount: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Sends a Get on the column OID itself, with no row suffix, and reads the first value of
        /// the reply as Integer32. Returns null on failure.
        /// </summary>
        private int? GetAlersSeverityLevel(ISnmpQuery query)
        {
            try
            {
                var response = query.Query(AlertSeverityLevel);
                var alerSeverityLevel = response.Pdu().Variables[0].Data;
                int alerSeverityLevelInt = ((Integer32) alerSeverityLevel).ToInt32();
                _eventLog.EventSuccess("AlertSeverityLevel", type: "System", id: AlertSeverityLevel, text: $"Value is {alerSeverityLevelInt}");
                return alerSeverityLevelInt;
            }
            catch (Exception ex)
            {
                _eventLog.EventWarning("AlertSeverityLevel", type: "System", id: AlertSeverityLevel, text: $"Error querying AlertSeverityLevel: {ex.Message}");
            }

            return null;
        }

        /// <summary>
        /// Same pattern for the description column, decoding the bytes as ASCII. Here a failure is
        /// logged as an error event, and null is returned from inside the catch block.
        /// </summary>
        private string GetAlertDescription(ISnmpQuery query)
        {
            try
            {
                var response = query.Query(AlertDescription);
                var alertDescription = response.Pdu().Variables[0].Data;
                var alertDescriptionString = ((OctetString)alertDescription).ToString(System.Text.Encoding.ASCII);
                _eventLog.EventSuccess("AlertDescription", type: "System", id: AlertDescription,
                    text: $"Value is {alertDescriptionString}");
                return alertDescriptionString;
            }
            catch (Exception ex)
            {
                _eventLog.EventError("AlertDescription", type: "System", id: AlertDescription,
                    text: $"Error querying AlertDescription: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Same pattern for the alert group column, read as Integer32, with a warning and null on
        /// failure.
        /// </summary>
        private int? GetAlertGroup(ISnmpQuery query)
        {
            try
            {
                var response = query.Query(AlertGroup);
                var alertGroup = response.Pdu().Variables[0].Data;
                int alertGroupInt = ((Integer32)alertGroup).ToInt32();
                _eventLog.EventSuccess("AlertGroup", type: "System", id: AlertGroup,
                    text: $"Value is {alertGroupInt}");
                return alertGroupInt;
            }
            catch (Exception ex)
            {
                _eventLog.EventWarning("AlertGroup", type: "System", id: AlertGroup,
                    text: $"Error querying AlertGroup: {ex.Message}");
            }

            return null;
        }

    }
}
