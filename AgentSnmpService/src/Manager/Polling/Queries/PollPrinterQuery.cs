/*
 * Polls one printer over SNMP and fills a PrinterPollResult with its vendor, supplies, input and
 * output trays, covers, alerts, identity fields and counters, then runs user-defined tasks. Update
 * is the only public step and fixes the order. Supplies are read before UpdateStandardFields
 * because the colour decision counts them. User tasks run after the standard fields. Unused colour
 * fields are cleared before the counter constraints, so those constraints see mono printers with
 * their colour counters already null. UpdateSuccess is shared state: the name, serial and
 * technology reads set it, and each user task ORs its result into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using log4net;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Agent.Data.CollectedData;
using Server.Data.PollTasks;

namespace Agent.SnmpService.Manager.Polling.Queries
{
    public class PollPrinterQuery : IPollQuery
    {
        private readonly ISnmpQueryFactory _snmpQueryFactory;
        private readonly EventLog _eventLog;
        private readonly IMacAddressResolver _macAddressResolver;
        private readonly ISnmpChannelFactory _snmpChannelFactory;
        /// <summary>
        /// Keys are full OID prefixes built by MakeVendorsMap, and values are manufacturer names.
        /// UpdateVendor matches a printer's SysObjectId against these keys.
        /// </summary>
        private readonly IDictionary<string, string> _vendors;
        /// <summary>
        /// The three task lists are built once in the constructor from the PollTable. Update runs
        /// them in this order: plain user tasks, then force tasks, then modify-value tasks.
        /// </summary>
        private readonly List<IPollQuery> _userTasks;
        private readonly List<IPollQuery> _userForceValues;
        private readonly List<IPollQuery> _userModifyValues;
        private ObjectIdentifier _pageCount = new ObjectIdentifier("1.3.6.1.2.1.43.12.1.1.4");
        private ObjectIdentifier _powerOnCount = new ObjectIdentifier("1.3.6.1.2.1.43.10.2.1.5.1.1");
        private ObjectIdentifier _deviceStatus = new ObjectIdentifier("1.3.6.1.2.1.25.3.2.1.5.1");
        private ObjectIdentifier _printerStatus = new ObjectIdentifier("1.3.6.1.2.1.25.3.5.1.1.1");
        /// <summary>
        /// Every Input* column OID below is InputRoot plus ".1.&lt;column&gt;". A single walk of
        /// InputRoot therefore returns every column of every tray row. The Output* and Cover*
        /// groups follow the same pattern under their own roots.
        /// </summary>
        protected readonly ObjectIdentifier InputRoot = new ObjectIdentifier("1.3.6.1.2.1.43.8.2");
        protected readonly ObjectIdentifier InputDescription = new ObjectIdentifier("1.3.6.1.2.1.43.8.2.1.18");
        protected readonly ObjectIdentifier InputMedia = new ObjectIdentifier("1.3.6.1.2.1.43.8.2.1.12");
        protected readonly ObjectIdentifier InputMaxCapacity = new ObjectIdentifier("1.3.6.1.2.1.43.8.2.1.9");
        protected readonly ObjectIdentifier InputCurrentCapacity = new ObjectIdentifier("1.3.6.1.2.1.43.8.2.1.10");
        protected readonly ObjectIdentifier InputUnits = new ObjectIdentifier("1.3.6.1.2.1.43.8.2.1.8");
        protected readonly ObjectIdentifier InputStatus = new ObjectIdentifier("1.3.6.1.2.1.43.8.2.1.11");
        protected readonly ObjectIdentifier OutputRoot = new ObjectIdentifier("1.3.6.1.2.1.43.9.2");
        protected readonly ObjectIdentifier OutputMaxCapacity = new ObjectIdentifier("1.3.6.1.2.1.43.9.2.1.4");
        protected readonly ObjectIdentifier OutputDescription = new ObjectIdentifier("1.3.6.1.2.1.43.9.2.1.12");
        protected readonly ObjectIdentifier OutputRemainingCapacity = new ObjectIdentifier("1.3.6.1.2.1.43.9.2.1.5");
        protected readonly ObjectIdentifier OutputUnits = new ObjectIdentifier("1.3.6.1.2.1.43.9.2.1.3");
        protected readonly ObjectIdentifier OutputDelivery = new ObjectIdentifier("1.3.6.1.2.1.43.9.2.1.20");
        protected readonly ObjectIdentifier OutputStatus = new ObjectIdentifier("1.3.6.1.2.1.43.9.2.1.6");
        protected readonly ObjectIdentifier CoverRoot = new ObjectIdentifier("1.3.6.1.2.1.43.6.1");
        protected readonly ObjectIdentifier CoverDescription = new ObjectIdentifier("1.3.6.1.2.1.43.6.1.1.2");
        protected readonly ObjectIdentifier CoverStatus = new ObjectIdentifier("1.3.6.1.2.1.43.6.1.1.3");
        private readonly ObjectIdentifier _printerName = new ObjectIdentifier("1.3.6.1.2.1.43.5.1.1.16.1");
        private readonly ObjectIdentifier _printerSerialNumber = new ObjectIdentifier("1.3.6.1.2.1.43.5.1.1.17.1");
        private readonly ObjectIdentifier _printerCurrentOperator = new ObjectIdentifier("1.3.6.1.2.1.43.5.1.1.4");
        private readonly ObjectIdentifier _printerServicePerson = new ObjectIdentifier("1.3.6.1.2.1.43.5.1.1.5");
        private readonly ObjectIdentifier _printerMarkerTechnology = new ObjectIdentifier("1.3.6.1.2.1.43.10.2.1.2.1.1");
        private readonly ObjectIdentifier _printerColorantMarkerIndex = new ObjectIdentifier("1.3.6.1.2.1.43.12.1.1.2.1");
        private readonly ObjectIdentifier _markerProcessColorants = new ObjectIdentifier("1.3.6.1.2.1.43.10.2.1.6.1");

        /// <summary>
        /// Set to true by any successful name, serial or technology read, or by any user task that
        /// returns true. Only the constructor sets it to false, so once it is true it stays true
        /// for later Update calls on the same instance.
        /// </summary>
        public bool UpdateSuccess { get; protected set; }

        /// <summary>
        /// Builds the task objects and the vendor map eagerly. A null PollTable, a null task
        /// sequence or a null vendors dictionary therefore fails here, not during polling.
        /// </summary>
        public PollPrinterQuery(ISnmpQueryFactory snmpQueryFactory, EventLog eventLog, PollTable userTasks,
            Dictionary<string, string> vendors, IMacAddressResolver macAddressResolver, ISnmpChannelFactory snmpChannelFactory)
        {
            _snmpQueryFactory = snmpQueryFactory;
            _eventLog = eventLog;
            _macAddressResolver = macAddressResolver;
            _snmpChannelFactory = snmpChannelFactory;
            _userTasks = GetUserTasks(userTasks.UserTasks);
            _userForceValues = GetUserTasks(userTasks.ForceTasks);
            _userModifyValues = GetUserTasks(userTasks.ModifyValueTasks);
            _vendors = MakeVendorsMap(vendors);
            UpdateSuccess = false;
        }

		/// <summary>
		/// Compares dot-separated parts as strings, not characters. So "1.3.6.1.4.1.1" is not a
		/// prefix of "1.3.6.1.4.1.11.2": the seventh parts "1" and "11" differ. It is a prefix of
		/// "1.3.6.1.4.1.1.5". The length check comes first, so the indexer never runs past the end
		/// of oidParts.
		/// </summary>
		protected bool IsOidPrefix(string oid, string prefix)
		{
			var oidParts = oid.Split('.');
			var parts = prefix.Split('.');

			return parts.Length <= oidParts.Length && !parts.Where((t, i) =>  t != oidParts[i]).Any();
		}

        /// <summary>
        /// Takes the first vendor entry, in dictionary enumeration order, whose key is a part-wise
        /// prefix of the printer's SysObjectId. When nothing matches, Manufacturer is set to null
        /// and a warning is logged. The assignment happens in both branches.
        /// </summary>
        protected void UpdateVendor(PrinterPollResult printer)
        {
            var vendor = _vendors.Where(m => IsOidPrefix(printer.SysObjectId, m.Key)).Select(m => m.Value).FirstOrDefault();
            if (vendor == null)
            {
                Log.Warn($"Cannot resolve printer manufacturer: {printer.SysObjectId}");
                _eventLog.EventWarning("Manufacturer", "System", null, $"Cannot resolve printer manufacturer: {printer.SysObjectId}");
            }
            else
            {
                _eventLog.EventSuccess("Manufacturer", "System", null, $"Manufacturer is: {vendor}");
            }

            printer.Manufacturer = vendor;
        }

        /// <summary>
        /// Builds one tray from all the varbinds that share a row index. Each varbind's OID decides
        /// which property it sets. The try sits inside the loop, so a value of an unexpected type
        /// only loses that one column, and the tray is still returned with the rest.
        /// </summary>
        protected PrinterInputTray ReadInputTray(IGrouping<uint, ISnmpMessage> messages)
        {
            // MediaName stays null when the walk returns no media column for this row.
            var tray = new PrinterInputTray
            {
                MediaName = null
            };
            foreach (var message in messages)
            {
                try
                {
                    var variable = message.Pdu().Variables[0];
                    var oid = variable.Id;
                    if (oid.IsChildOf(InputDescription))
                    {
                        tray.Description = ((OctetString)variable.Data).ToString(Encoding.ASCII);
                    }
                    else if (oid.IsChildOf(InputMedia))
                    {
                        tray.MediaName = ((OctetString)variable.Data).ToString(Encoding.ASCII);
                    }
                    else if (oid.IsChildOf(InputUnits))
                    {
                        tray.Unit = ((Integer32)variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(InputStatus))
                    {
                        tray.Status = ((Integer32)variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(InputMaxCapacity))
                    {
                        tray.MaxCapacity = ((Integer32)variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(InputCurrentCapacity))
                    {
                        tray.CurrentCapacity = ((Integer32)variable.Data).ToInt32();
                    }
                }
                catch (Exception e)
                {
                    _eventLog.EventWarning("InputTray", "System", null, $"Error reading input trays: {e.Message}");
                    Log.Error("Error reading input tray ", e);
                }
            }
            return tray;
        }

        /// <summary>
        /// Walks the input table and turns each row into a PrinterInputTray. If the query itself or
        /// the grouping throws, only the trays already added are kept, and InputTrays is still
        /// assigned, possibly as an empty list.
        /// </summary>
        protected void UpdateInputTrays(PrinterPollResult printer)
        {
            var inputs = new List<PrinterInputTray>();
            try
            {
                var query = _snmpQueryFactory.Create(printer.IpAddress, printer.Community);
                var rootParts = InputRoot.ToNumerical();
                // Messages are grouped by the row index, the last sub-identifier, and each group
                // becomes one tray.
                var messages = query.QueryList(InputRoot)
                    .GroupBy(m => m.Pdu().Variables[0].Id.ToNumerical().Skip(rootParts.Length).Last());
                inputs.AddRange(messages.Select(ReadInputTray));
            }
            catch (Exception e)
            {
                _eventLog.EventWarning("InputTray", "System", null, $"Error querying input trays: {e.Message}");
                Log.Error("Error reading input trays", e);
            }
            printer.InputTrays = inputs;
        }

        /// <summary>
        /// Same per-row pattern as ReadInputTray, for output tray columns. OutputDelivery is not
        /// matched here, so that column's varbinds are ignored.
        /// </summary>
        protected PrinterOutputTray ReadOutputTray(IGrouping<uint, ISnmpMessage> messages)
        {
            var tray = new PrinterOutputTray();
            foreach (var message in messages)
            {
                try
                {
                    var variable = message.Pdu().Variables[0];
                    var oid = variable.Id;
                    if (oid.IsChildOf(OutputDescription))
                    {
                        tray.Description = ((OctetString)variable.Data).ToString(Encoding.ASCII);
                    }
                    else if (oid.IsChildOf(OutputUnits))
                    {
                        tray.Unit = ((Integer32)variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(OutputStatus))
                    {
                        tray.Status = ((Integer32)variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(OutputMaxCapacity))
                    {
                        tray.MaxCapacity = ((Integer32)variable.Data).ToInt32();
                    }
                    else if (oid.IsChildOf(OutputRemainingCapacity))
                    {
                        tray.RemainingCapacity = ((Integer32)variable.Data).ToInt32();
                    }
                }
                catch (Exception e)
                {
                    _eventLog.EventWarning("OutputTray", "System", null, $"Error reading output trays: {e.Message}");
                    Log.Error("Error reading output tray ", e);
                }
            }
            return tray;
        }

        /// <summary>
        /// Walks the output table and stores one PrinterOutputTray per row index, using the same
        /// grouping as UpdateInputTrays. OutputTrays is always assigned, empty if the query fails.
        /// </summary>
        protected void UpdateOutputTrays(PrinterPollResult printer)
        {
            var outputs = new List<PrinterOutputTray>();
            try
            {
                var query = _snmpQueryFactory.Create(printer.IpAddress, printer.Community);
                var rootParts = OutputRoot.ToNumerical();
                var messages = query.QueryList(OutputRoot)
                    .GroupBy(m => m.Pdu().Variables[0].Id.ToNumerical().Skip(rootParts.Length).Last());
                outputs.AddRange(messages.Select(ReadOutputTray));
            }
            catch (Exception e)
            {
                _eventLog.EventWarning("OutputTray", "System", null, $"Error querying output trays: {e.Message}");
                Log.Error("Error querying output trays", e);
            }
            printer.OutputTrays = outputs;
        }

        /// <summary>
        /// Builds one cover from its description and status columns. Other columns in the group are
        /// ignored.
        /// </summary>
        protected PrinterCover ReadCover(IGrouping<uint, ISnmpMessage> messages)
        {
            var cover = new PrinterCover();
            foreach (var message in messages)
            {
                try
                {
                    var variable = message.Pdu().Variables[0];
                    var oid = variable.Id;
                    if (oid.IsChildOf(CoverDescription))
                    {
                        cover.Description = ((OctetString)variable.Data).ToString(Encoding.ASCII);
                    }
                    else if (oid.IsChildOf(CoverStatus))
                    {
                        cover.Status = ((Integer32)variable.Data).ToInt32();
                    }
                }
                catch (Exception e)
                {
                    _eventLog.EventWarning("PrinterCover", "System", null, $"Error reading printer covers: {e.Message}");
                    Log.Error("Error reading output tray ", e);
                }
            }
            return cover;
        }

        /// <summary>
        /// Walks the cover table and stores one PrinterCover per row index. Covers is always
        /// assigned, even if the walk fails.
        /// </summary>
        protected void UpdateCovers(PrinterPollResult printer)
        {
            var covers = new List<PrinterCover>();
            try
            {
                var query = _snmpQueryFactory.Create(printer.IpAddress, printer.Community);
                var rootParts = CoverRoot.ToNumerical();
                var messages = query.QueryList(CoverRoot)
                    .GroupBy(m => m.Pdu().Variables[0].Id.ToNumerical().Skip(rootParts.Length).Last());
                covers.AddRange(messages.Select(ReadCover));
            }
            catch (Exception e)
            {
                _eventLog.EventWarning("PrinterCover", "System", null, $"Error querying printer covers: {e.Message}");
                Log.Error("Error querying output trays", e);
            }
            printer.Covers = covers;
        }

        /// <summary>
        /// Returns the name as ASCII text and sets UpdateSuccess on success. Any failure, such as a
        /// timeout or a non-string value, is logged as an error and yields null. Update later
        /// replaces a null name with the IP address.
        /// </summary>
        private string GetPrinterName(ISnmpQuery query)
        {
            try
            {
                var data = query.Query(_printerName);
                var value = ((OctetString)data.Pdu().Variables[0].Data).ToString(Encoding.ASCII);
                _eventLog.EventSuccess("PrinterName", "System", _printerName, $"Value is {value}");
                UpdateSuccess = true;
                return value;
            }
            catch (Exception e)
            {
                _eventLog.EventError("PrinterName", "System", _printerName, $"Error querying PrinterName: {e.Message}");
            }
            return null;
        }

        /// <summary>
        /// Same pattern as GetPrinterName. Returns null when the serial number cannot be read or is
        /// not an OctetString.
        /// </summary>
        private string GetPrinterSerialNumber(ISnmpQuery query)
        {
            try
            {
                var data = query.Query(_printerSerialNumber);
                var value = ((OctetString)data.Pdu().Variables[0].Data).ToString(Encoding.ASCII);
                _eventLog.EventSuccess("SerialNumber", "System", _printerSerialNumber, $"Value is {value}");
                UpdateSuccess = true;
                return value;
            }
            catch (Exception e)
            {
                _eventLog.EventError("SerialNumber", "System", _printerSerialNumber,
                    $"Error querying serial number: {e.Message}");
            }
            return null;
        }

        /// <summary>
        /// Returns the marker technology code. Any failure returns -1 rather than null, so the
        /// caller's "?? -1" fallback and this path give the same value.
        /// </summary>
        private int? GetPrinterTechnology(ISnmpQuery query)
        {
            try
            {
                var data = query.Query(_printerMarkerTechnology);
                var value = ((Integer32)data.Pdu().Variables[0].Data).ToInt32();
                _eventLog.EventSuccess("PrinterTechnology", "System", _printerMarkerTechnology, $"Value is {value}");
                UpdateSuccess = true;
                return value;
            }
            catch (Exception e)
            {
                _eventLog.EventWarning("PrinterTechnology", "System", _printerMarkerTechnology,
                    $"Error querying marker technology: {e.Message}");
            }
            return -1;
        }

        /// <summary>
        /// Walks the colorant-count column and returns the largest value found, or null when the
        /// walk is empty or fails. For example, values 1 and 4 give 4. Every value is logged before
        /// the empty check; a non-integer value throws inside the loop and leads to null.
        /// </summary>
        private int? GetMarkerProcessColorantsCount(ISnmpQuery query)
        {
            try
            {
                var varbinds = query.QueryList(_markerProcessColorants).Select(c => c.Pdu().Variables[0]).ToList();
                foreach (var varbind in varbinds)
                {
                    _eventLog.EventSuccess("ColorantCount", "System", varbind.Id, $"Value is {((Integer32)varbind.Data).ToInt32()}");   
                }
                
                if (varbinds.Count == 0)
                {
                    return null;
                }

                return varbinds.Select(c => ((Integer32)c.Data).ToInt32()).Max();
                
            }
            catch (Exception e)
            {
                _eventLog.EventError("ColorantCount", "System", _printerColorantMarkerIndex,
                    $"Error querying color count: {e.Message}");
            }
            return null;
        }

        /// <summary>
        /// Opens a dedicated channel for the MAC resolver and disposes it when done. SNMP errors
        /// and timeouts yield PhysicalAddress.None. Other exceptions propagate to
        /// UpdateStandardFields, whose catch then skips the technology and colour steps.
        /// </summary>
        private PhysicalAddress GetMacAddress(IPAddress ipAddress, string community)
        {
            try
            {
                using (ISnmpChannel channel = _snmpChannelFactory.Create(ipAddress, community))
                {
                    var address = _macAddressResolver.Resolve(channel);
                    return address;
                }
            }
            catch (SnmpException e)
            {
                Log.Error(e);
            }
            catch (System.TimeoutException e)
            {
                Log.Error(e);
            }
            return PhysicalAddress.None;
        }

        /// <summary>
        /// Reads name, serial, MAC, technology and colour capability in that order, all on one
        /// query object except the MAC read. One outer try means an exception escaping a step
        /// leaves every later field at its previous value.
        /// </summary>
        private void UpdateStandardFields(PrinterPollResult printer)
        {
            try
            {
                var query = _snmpQueryFactory.Create(printer.IpAddress, printer.Community);

                printer.Name = GetPrinterName(query);
                Log.Debug($"Name is {printer.Name}");
                printer.SerialNumber = GetPrinterSerialNumber(query);
                Log.Debug($"Sn is {printer.SerialNumber}");
                printer.MacAddress = GetMacAddress(printer.IpAddress, printer.Community);
                Log.Debug($"Mac is {printer.MacAddress}");
                printer.Technology = GetPrinterTechnology(query) ?? -1;
                Log.Debug($"Technology is {printer.Technology} ({printer.TechnologyText})");

                // A null count leaves IsColor null, so later constraints that test IsColor == true
                // or IsColor == false treat the printer as neither.
                var colorantCount = GetMarkerProcessColorantsCount(query);
                
                if (colorantCount != null)
                {
                    // Example: a maximum of 4 colorants gives true, and a maximum of 1 gives
                    // false.
                    printer.IsColor = colorantCount > 1;
                    Log.Debug($"Colorant count is {colorantCount}");
                }
                else
                {
                    printer.IsColor = null;
                }

                // Counts supplies whose Type is in this list. printer.Supplies must already be
                // set, which Update ensures by reading supplies first.
                List<long> tonerTypes = new List<long> {3L, 5L, 6L, 7L,21L};
                var tonerCount = printer.Supplies.Count(sup => tonerTypes.Contains(sup.Type));
                
                Log.Debug($"Colorants from 2 sources : model: {printer.Model}, colorants from mib: {colorantCount}, colorants from supply: {tonerCount}");

                // Four or more matching supplies that disagree with the colorant count force
                // IsColor to true. For example, a count of 1 with 4 matching supplies gives true.
                // A null count also differs from any tonerCount, so 4 matching supplies then set
                // true as well.
                if (colorantCount != tonerCount && tonerCount>=4)
                {
                    Log.Info($"Altered colorants : model: {printer.Model}, colorants from mib: {colorantCount}, colorants from supply: {tonerCount}");
                    printer.IsColor = true;
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error running UpdateStandardFields {printer.Id}");
                Log.Error(e);
            }
        }

        /// <summary>
        /// Turns each task definition into an IPollQuery through PollQueryFactory, keeping the
        /// definitions' order.
        /// </summary>
        private List<IPollQuery> GetUserTasks(IEnumerable<PollTaskDefinition> pollTaskDefinitions)
        {
            return pollTaskDefinitions.Select(d => PollQueryFactory.CreateTaskFor(_snmpQueryFactory, _eventLog, d)).ToList();
        }

        /// <summary>
        /// Prepends "1.3.6.1.4.1." to each key, so a key "1234" becomes "1.3.6.1.4.1.1234" for
        /// matching against SysObjectId. Duplicate resulting keys make ToDictionary throw in the
        /// constructor.
        /// </summary>
        private static IDictionary<string, string> MakeVendorsMap(Dictionary<string, string> vendors)
        {
            return vendors.ToDictionary(vendor => "1.3.6.1.4.1." + vendor.Key, vendor => vendor.Value);
        }

        /// <summary>
        /// Runs the tasks in list order against the same printer, so a later task sees values set
        /// by earlier ones. A throwing task is logged and skipped, and the rest still run.
        /// </summary>
        private void RunTasks(PrinterPollResult printer, List<IPollQuery> tasks)
        {
            foreach (var task in tasks)
            {
                try
                {

                    Log.Debug($"Executing {task} for {printer.IpAddress}");
                    var result = task.Update(printer);
                    UpdateSuccess |= result;
                }
                catch (Exception exception)
                {
                    Log.Warn($"Error running {task} for {printer.IpAddress}", exception);
                }
            }
        }

        /// <summary>
        /// The order matters because later constraints read fields earlier ones may fill. For
        /// example, PrintBw filled by PrintingConstraints and CopyBw filled by CopyingConstraints
        /// feed LifecountA4Constraint.
        /// </summary>
        private void UpdateConstraints(PrinterPollResult p)
        {
            PrintingConstraints(p);
            CopyingConstraints(p);
            ScanTotalConstraint(p);
            FaxTotalConstraint(p);
            DuplexTotalConstraint(p);
            A3PrintTotalConstraint(p);
            A3CopyTotalConstraint(p);
            A5TotalConstraint(p);
            LifecountA4Constraint(p);
            LifecountA3Constraint(p);
            XeroxColorsConstraint(p);
        }

        /// <summary>
        /// A missing meter (null) takes the calculated value. A present meter that disagrees is
        /// kept, and only a warning records the difference. An equal value does nothing. Passing
        /// null as currentValue therefore forces the calculated value in.
        /// </summary>
        private void FillField(string fieldName, long? currentValue, long fixedValue, Action<long?> setValue)
        {
            if (currentValue == null)
            {
                _eventLog.EventSuccess(fieldName, "Constraint", null, $"Calculated value: {fixedValue}");
                setValue.Invoke(fixedValue);
            }
            else if (currentValue.Value != fixedValue)
            {
                _eventLog.EventWarning(fieldName, "Constraint", null, $"Calculated value {fixedValue} differs from meter {currentValue.Value}");
            }
        }

        /// <summary>
        /// The else-if chain applies only the first rule whose inputs are present. Example: PrintBw
        /// 700 and PrintColor 300 with PrintTotal null set PrintTotal to 1000. With PrintTotal
        /// already 1050, it stays 1050 and a warning is logged. The colour and bw-equals-total
        /// rules need IsColor to be exactly true or false; null matches neither.
        /// </summary>
        private void PrintingConstraints(PrinterPollResult p)
        {
            if (p.PrintBw != null && p.PrintColor != null)
            {
                //total = bw + color
                FillField("Print total", p.PrintTotal, (p.PrintBw + p.PrintColor).Value, v => p.PrintTotal = v);
            }
            else if (p.PrintTotal != null && p.PrintColor != null)
            {
                //bw = total - color
                FillField("Print bw", p.PrintBw, (p.PrintTotal - p.PrintColor).Value, v => p.PrintBw = v);
            }
            else if (p.PrintTotal != null && p.PrintBw != null && p.IsColor == true)
            {
                //color = total - bw
                FillField("Print color", p.PrintColor, (p.PrintTotal - p.PrintBw).Value, v => p.PrintColor = v);
            }
            else if (p.PrintTotal != null && p.PrintBw == null && p.IsColor == false)
            {
                //bw = total
                FillField("Print bw (total)", p.PrintBw, p.PrintTotal.Value, v => p.PrintBw = v);
            }

            // Passing null forces PrintBw to be overwritten even when a meter value exists.
            // Example: PrintBwTotal 5000 and CopyBw 1200 set PrintBw to 3800.
            if (p.PrintBwTotal != null && p.CopyBw != null)
            {
                FillField("Print bw (calculated from BWTotal)", null, (p.PrintBwTotal - p.CopyBw).Value, v => p.PrintBw = v);
            }

            // Likewise forces PrintColor to PrintColorTotal minus CopyColor, and only for printers
            // known to be colour.
            if (p.PrintColorTotal != null && p.IsColor == true && p.CopyColor != null)
            {
                FillField("Print color (calculated from ColorTotal)", null, (p.PrintColorTotal - p.CopyColor).Value, v => p.PrintColor = v);
            }
        }

        /// <summary>
        /// Same rule chain as the first part of PrintingConstraints, applied to copy counters. Only
        /// the first matching branch runs.
        /// </summary>
        private void CopyingConstraints(PrinterPollResult p)
        {
            if (p.CopyBw != null && p.CopyColor != null)
            {
                //total = bw + color
                FillField("Copy total", p.CopyTotal, p.CopyBw.Value + p.CopyColor.Value, v => p.CopyTotal = v);
            }
            else if (p.CopyTotal != null && p.CopyColor != null)
            {
                //bw = total - color
                FillField("Copy bw", p.CopyBw, (p.CopyTotal - p.CopyColor).Value, v => p.CopyBw = v);
            }
            else if (p.CopyTotal != null && p.CopyBw != null && p.IsColor == true)
            {
                //color = total - bw
                FillField("Copy color", p.CopyColor, (p.CopyTotal - p.CopyBw).Value, v => p.CopyColor = v);
            }
            else if (p.CopyTotal != null && p.CopyBw == null && p.IsColor == false)
            {
                //bw = total
                FillField("Copy bw (total)", p.CopyBw, p.CopyTotal.Value, v => p.CopyBw = v);
            }
        }

        /// <summary>
        /// Same chain as for copies, minus the bw-equals-total rule. A mono scanner with only
        /// ScanTotal therefore gets no ScanBw from here.
        /// </summary>
        private void ScanTotalConstraint(PrinterPollResult p)
        {
            if (p.ScanBw != null && p.ScanColor != null)
            {
                //total = bw + color
                FillField("Scan total", p.ScanTotal, (p.ScanBw + p.ScanColor).Value, v => p.ScanTotal = v);
            }
            else if (p.ScanTotal != null && p.ScanColor != null)
            {
                //bw = total - color
                FillField("Scan bw", p.ScanBw, (p.ScanTotal - p.ScanColor).Value, v => p.ScanBw = v);
            }
            else if (p.ScanTotal != null && p.ScanBw != null && p.IsColor == true)
            {
                //color = total - bw
                FillField("Scan color", p.ScanColor, (p.ScanTotal - p.ScanBw).Value, v => p.ScanColor = v);
            }
        }

        /// <summary>
        /// Same three-rule chain as ScanTotalConstraint, for fax counters.
        /// </summary>
        private void FaxTotalConstraint(PrinterPollResult p)
        {
            if (p.FaxBw != null && p.FaxColor != null)
            {
                //total = bw + color
                FillField("Fax total", p.FaxTotal, (p.FaxBw + p.FaxColor).Value, v => p.FaxTotal = v);
            }
            else if (p.FaxTotal != null && p.FaxColor != null)
            {
                //bw = total - color
                FillField("Fax bw", p.FaxBw, (p.FaxTotal - p.FaxColor).Value, v => p.FaxBw = v);
            }
            else if (p.FaxTotal != null && p.FaxBw != null && p.IsColor == true)
            {
                //color = total - bw
                FillField("Fax color", p.FaxColor, (p.FaxTotal - p.FaxBw).Value, v => p.FaxColor = v);
            }
        }


        /// <summary>
        /// Only derives the total from both parts; a missing part is never back-filled from the
        /// total.
        /// </summary>
        protected void DuplexTotalConstraint(PrinterPollResult p)
        {

                //total = bw + color
            if (p.DuplexBw != null && p.DuplexColor != null)
            {
                FillField("Duplex total", p.DuplexTotal, (p.DuplexBw+p.DuplexColor).Value, v => p.DuplexTotal = v);
            }
        }
        /// <summary>
        /// Fills or checks the A3 print total as bw plus colour. It runs only when both parts are
        /// present.
        /// </summary>
        private void A3PrintTotalConstraint(PrinterPollResult p)
        {

            if (p.A3PrintBw != null && p.A3PrintColor != null)
            {
                FillField("A3 print total", p.A3PrintTotal, (p.A3PrintBw + p.A3PrintColor).Value, v => p.A3PrintTotal = v);
            }
        }

        /// <summary>
        /// Fills or checks the A3 copy total as bw plus colour. It runs only when both parts are
        /// present.
        /// </summary>
        private void A3CopyTotalConstraint(PrinterPollResult p)
        {
            if (p.A3CopyBw != null && p.A3CopyColor != null)
            {
                FillField("A3 copy total", p.A3CopyTotal, (p.A3CopyBw + p.A3CopyColor).Value, v => p.A3CopyTotal = v);
            }
        }

        /// <summary>
        /// Fills or checks the A5 total as bw plus colour. It runs only when both parts are
        /// present.
        /// </summary>
        private void A5TotalConstraint(PrinterPollResult p)
        {
            if (p.A5Bw != null && p.A5Color != null)
            {
                FillField("A5 total", p.A5Total, (p.A5Bw + p.A5Color).Value, v => p.A5Total = v);
            }
        }

        /// <summary>
        /// Checks or fills LifeCountA4 as print plus copy, adding the colour counters when the
        /// printer is colour and both are present. For mono printers it can instead back-fill one
        /// bw counter from the life count. Example: LifeCountA4 9000 and CopyBw 2000 fill a missing
        /// PrintBw with 7000.
        /// </summary>
        private void LifecountA4Constraint(PrinterPollResult p)
        {
            if (p.PrintBw != null && p.CopyBw != null)
            {
                var total = p.PrintBw + p.CopyBw;
                if (p.IsColor == true
                    && p.PrintColor != null && p.CopyColor != null)
                {
                    total += p.PrintColor + p.CopyColor;
                }

                FillField("Lifecount A4", p.LifeCountA4, total.Value, v => p.LifeCountA4 = v);
            }
            else if (p.IsColor == false && p.LifeCountA4 != null && p.CopyBw != null)
            {
                FillField("Print bw (lifecount A4)", p.PrintBw, (p.LifeCountA4 - p.CopyBw).Value, v => p.PrintBw = v);
            }
            else if (p.IsColor == false && p.LifeCountA4 != null && p.PrintBw != null)
            {
                FillField("Copy bw (lifecount A4)", p.CopyBw, (p.LifeCountA4 - p.PrintBw).Value, v => p.CopyBw = v);
            }
        }

        /// <summary>
        /// Runs only while LifeCountA3 is null, so FillField always assigns and never compares.
        /// Example: A3PrintBw 40 and A3CopyBw 10 on a mono printer give 50.
        /// </summary>
        private void LifecountA3Constraint(PrinterPollResult p)
        {
            if (p.A3PrintBw != null && p.A3CopyBw != null && p.LifeCountA3 == null)
            {
                var total = p.A3PrintBw + p.A3CopyBw;
                if (p.IsColor == true && p.A3PrintColor != null && p.A3CopyColor != null)
                {
                    total += p.A3PrintColor + p.A3CopyColor;
                }

                FillField("Lifecount A3", p.LifeCountA3, total.Value, v => p.LifeCountA3 = v);
            }
        }

        /// <summary>
        /// total stays null, so FillField always assigns. Each run replaces PrintColorLevel1 with
        /// PrintColorLevel1 minus PrintBwImpressions. For example, 1500 and 1000 leave 500.
        /// </summary>
        private void XeroxColorsConstraint(PrinterPollResult p)
        {
            long? total = null;

            Log.Debug(
                $"Printer XEROX CONSTRAINT CALCULATED STARTED FOR {p.IpAddress} DATA is PrintBwImpressions:[{p.PrintBwImpressions}] and PrintColorLevel1:[{p.PrintColorLevel1}]");

            if (p.PrintBwImpressions != null && p.PrintColorLevel1 != null)
            {
                Log.Debug(
                    $"Printer XEROX CONSTRAINT CALCULATED FOR {p.IpAddress} DATA is PrintBwImpressions:[{p.PrintBwImpressions}] and PrintColorLevel1:[{p.PrintColorLevel1}]");
                FillField("Print Color Level 1 calculated", total, p.PrintColorLevel1.Value - p.PrintBwImpressions.Value,
                    v => p.PrintColorLevel1 = v);
            }
            else
            {
                Log.Debug(
                    $"Printer XEROX COSNTRAINT NOT CALCULATED FOR {p.IpAddress} DATA is PrintBwImpressions:[{p.PrintBwImpressions}] and PrintColorLevel1:[{p.PrintColorLevel1}]");
            }
        }

        /// <summary>
        /// Applies only when IsColor is exactly false; null leaves everything alone. Toner readings
        /// for the three colours are replaced by readings with no value. The colour counters are
        /// nulled so the later constraints treat them as absent.
        /// </summary>
        private void ClearUnusedColorFields(PrinterPollResult printer)
        {
            if (printer.IsColor != null && printer.IsColor.Value == false)
            {
                printer.TonerLevelCyan = new MeterReading<int>(new ObjectIdentifier(new uint[2]), null);
                printer.TonerLevelMagenta = new MeterReading<int>(new ObjectIdentifier(new uint[2]), null);
                printer.TonerLevelYellow = new MeterReading<int>(new ObjectIdentifier(new uint[2]), null);
                printer.TonerMaxCapacityCyan = new MeterReading<int>(new ObjectIdentifier(new uint[2]), null);
                printer.TonerMaxCapacityMagenta = new MeterReading<int>(new ObjectIdentifier(new uint[2]), null);
                printer.TonerMaxCapacityYellow = new MeterReading<int>(new ObjectIdentifier(new uint[2]), null);
                printer.TonerRemainingPagesCyan = new MeterReading<int>(new ObjectIdentifier(new uint[2]), null);
                printer.TonerRemainingPagesMagenta = new MeterReading<int>(new ObjectIdentifier(new uint[2]), null);
                printer.TonerRemainingPagesYellow = new MeterReading<int>(new ObjectIdentifier(new uint[2]), null);
                printer.PrintColor = null;
                printer.A3PrintColor = null;
                printer.A5Color = null;
                printer.CopyColor = null;
                printer.A3CopyColor = null;
            }
        }

        /// <summary>
        /// Runs every polling step against one printer and returns the shared UpdateSuccess flag.
        /// Each step's failures are contained in its own try blocks, so a failing step does not
        /// stop the later ones. The only exception is what MarkerColorantsQuery,
        /// MarkerSuppliesQuery or AlertsQuery might throw themselves.
        /// </summary>
        public bool Update(PrinterPollResult printer)
        {
            Log.Debug($"Start UpdateVendor for {printer.IpAddress}");
            UpdateVendor(printer);
            Log.Debug($"End UpdateVendor for {printer.IpAddress}");
            
            Log.Debug($"Start Reading supplies for {printer.IpAddress}");
            var markerColorantsQuery = new MarkerColorantsQuery(_eventLog, _snmpQueryFactory);
            var colorants = markerColorantsQuery.ReadColorants(printer);
            Log.Debug($"End reading supplies for {printer.IpAddress}");
            
            Log.Debug($"Start UpdateSupplies for {printer.IpAddress}");         
            var markerSuppliesQuery = new MarkerSuppliesQuery(_eventLog, _snmpQueryFactory);
            printer.Supplies = markerSuppliesQuery.ReadSupplies(printer,colorants );
            Log.Debug($"End UpdateSupplies for {printer.IpAddress}");
            
            Log.Debug($"Start UpdateInputTrays for {printer.IpAddress}");
            UpdateInputTrays(printer);
            Log.Debug($"End UpdateInputTrays for {printer.IpAddress}");
            
            Log.Debug($"Start UpdateOutputTrays for {printer.IpAddress}");
            UpdateOutputTrays(printer);
            Log.Debug($"End UpdateOutputTrays for {printer.IpAddress}");
            
            Log.Debug($"Start UpdateCovers for {printer.IpAddress}");
            UpdateCovers(printer);
            Log.Debug($"End UpdateCovers for {printer.IpAddress}");
            
            Log.Debug($"Start UpdateAlertFields for {printer.IpAddress}");
            var alertsQuery = new AlertsQuery(_snmpQueryFactory, _eventLog);
            alertsQuery.Update(printer);
            Log.Debug($"End UpdateAlertFields for {printer.IpAddress}");
            
            Log.Debug($"Start UpdateStandardFields for {printer.IpAddress}");
            UpdateStandardFields(printer);
            Log.Debug($"End UpdateStandardFields for {printer.IpAddress}");
            
            Log.Debug($"Start UpdateUserTasks for {printer.IpAddress}");
            RunTasks(printer, _userTasks);
            Log.Debug($"End UpdateUserTasks for {printer.IpAddress}");
            
            Log.Debug($"Start UpdateUserForceTasks for {printer.IpAddress}");
            RunTasks(printer, _userForceValues);
            Log.Debug($"End UpdateUserForceTasks for {printer.IpAddress}");
            
            Log.Debug($"Start UpdateUserModifyValueTasks for {printer.IpAddress}");
            RunTasks(printer, _userModifyValues);
            Log.Debug($"End UpdateUserModifyValueTasks for {printer.IpAddress}");
            
            Log.Debug($"Start ClearUnusedColorFields for {printer.IpAddress}");
            ClearUnusedColorFields(printer);
            Log.Debug($"End ClearUnusedColorFields for {printer.IpAddress}");
            
            Log.Debug($"Start UpdateConstraints for {printer.IpAddress}");
            UpdateConstraints(printer);
            Log.Debug($"End UpdateConstraints for {printer.IpAddress}");

            // Gives the result a readable name when no name was read and no task supplied one.
            if (printer.Name == null)
                printer.Name = printer.IpAddress.ToString();

            return UpdateSuccess;
        }

        /// <summary>
        /// One logger shared by all instances, named after this class through reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
