/*
 * Carries out the server's user poll tasks on one printer result. MeterTask.Update finds the named
 * long? meter by reflection and passes its current value to the subclass. It writes back the value
 * it gets, sets the optional IncludedInTotals flag, and logs a User event. The subclasses read one
 * OID, sum several OIDs, parse a forced value, or scale the current value. Exceptions are caught
 * and logged, so failure shows only as a false return.
 */
using System;
using System.Linq;
using System.Reflection;
using Agent.Data.CollectedData;
using Lextm.SharpSnmpLib;
using Server.Data.PollTasks;

namespace Agent.SnmpService.Manager.Polling.Queries
{
    /// <summary>
    /// A user task of the server: it sets the meter that its definition names (a long? property
    /// of PrinterPollResult), and its "{Meter}IncludedInTotals" flag where the definition gives
    /// one. Its events are of type "User".
    /// </summary>
    public abstract class MeterTask : IPollQuery
    {
        public const string UserType = "User";

        protected MeterTask(EventLog eventLog, PollTaskDefinition definition)
        {
            EventLog = eventLog;
            Definition = definition;
        }

        protected EventLog EventLog { get; }
        protected PollTaskDefinition Definition { get; }

        public bool Update(PrinterPollResult printer)
        {
            // Meter may be null; the empty name then finds no property and reaches the error
            // branch, where GetProperty(null) would have thrown.
            var meter = typeof(PrinterPollResult).GetProperty(Definition.Meter ?? string.Empty, BindingFlags.Public | BindingFlags.Instance);
            // Only nullable long properties count as meters; a property of the same name with
            // another type is rejected.
            if (meter == null || meter.PropertyType != typeof(long?))
            {
                EventLog.EventError(Definition.Meter, UserType, null, $"{Definition.Meter} is no meter");
                return false;
            }
            try
            {
                // The current value is passed so a modify task can scale it; the result is written
                // even when it is null.
                var value = GetValue(printer, (long?)meter.GetValue(printer));
                meter.SetValue(printer, value);
                // The flag is looked up by name only. It is set only when the definition gives a
                // value and such a property exists; otherwise it keeps its value.
                var included = typeof(PrinterPollResult).GetProperty(Definition.Meter + "IncludedInTotals");
                if (Definition.IncludeInTotals.HasValue && included != null)
                    included.SetValue(printer, Definition.IncludeInTotals.Value);
                EventLog.EventSuccess(Definition.Meter, UserType, Oid, $"Value is {value}");
                return true;
            }
            catch (Exception e)
            {
                // Timeouts, bad data and parse errors all end here as an error event. The meter is
                // written before the flag, so a failing flag write leaves the new meter value in
                // place.
                EventLog.EventError(Definition.Meter, UserType, Oid, $"Error reading {Definition.Meter}: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Events carry no OID unless a subclass overrides this, as the single-OID read does.
        /// </summary>
        protected virtual ObjectIdentifier Oid => null;

        protected abstract long? GetValue(PrinterPollResult printer, long? current);

        /// <summary>
        /// Counters, gauges and integers, or text that holds a number.
        /// </summary>
        protected static long ToLong(ISnmpData data)
        {
            // Unsigned SNMP types widen into long. A Counter64 above long.MaxValue wraps negative
            // in the unchecked cast. Any other type is parsed from its trimmed text, so
            // non-numeric text throws FormatException.
            switch (data)
            {
                case Integer32 integer: return integer.ToInt32();
                case Counter32 counter: return counter.ToUInt32();
                case Gauge32 gauge: return gauge.ToUInt32();
                case TimeTicks ticks: return ticks.ToUInt32();
                case Counter64 counter: return (long)counter.ToUInt64();
                default: return long.Parse(data.ToString().Trim());
            }
        }

        public override string ToString()
        {
            return $"{Definition.Type} {Definition.Meter}";
        }
    }

    public class MeterFromOidQuery : MeterTask
    {
        private readonly ISnmpQueryFactory _snmpQueryFactory;

        public MeterFromOidQuery(ISnmpQueryFactory snmpQueryFactory, EventLog eventLog, PollTaskDefinition definition) : base(eventLog, definition)
        {
            _snmpQueryFactory = snmpQueryFactory;
        }

        protected override ObjectIdentifier Oid => new ObjectIdentifier(Definition.Oid);

        protected override long? GetValue(PrinterPollResult printer, long? current)
        {
            // Builds a query for the printer's address and community on each call and takes the
            // first variable of the reply. A reply without variables throws into Update's catch.
            return ToLong(_snmpQueryFactory.Create(printer.IpAddress, printer.Community).Query(Oid).Pdu().Variables[0].Data);
        }
    }

    /// <summary>
    /// The sum of the values of all its OIDs.
    /// </summary>
    public class MeterFromMultiOidQuery : MeterTask
    {
        private readonly ISnmpQueryFactory _snmpQueryFactory;

        public MeterFromMultiOidQuery(ISnmpQueryFactory snmpQueryFactory, EventLog eventLog, PollTaskDefinition definition) : base(eventLog, definition)
        {
            _snmpQueryFactory = snmpQueryFactory;
        }

        protected override long? GetValue(PrinterPollResult printer, long? current)
        {
            // One query object serves every OID. For example, OIDs reading 1200 and 300 give 1500,
            // and an empty list gives 0. Any single failing OID fails the whole task.
            var query = _snmpQueryFactory.Create(printer.IpAddress, printer.Community);
            return Definition.Oids.Sum(oid => ToLong(query.Query(new ObjectIdentifier(oid)).Pdu().Variables[0].Data));
        }
    }

    public class MeterFromForceValue : MeterTask
    {
        public MeterFromForceValue(EventLog eventLog, PollTaskDefinition definition) : base(eventLog, definition)
        {
        }

        protected override long? GetValue(PrinterPollResult printer, long? current)
        {
            // ForcedValue is parsed on every poll; text that is not a whole number throws into
            // Update's catch, and the meter keeps its value.
            return long.Parse(Definition.ForcedValue);
        }
    }

    /// <summary>
    /// Multiplies the meter read so far by the definition's argument (e.g. 2 where the device
    /// counts large pages once); a meter without a value stays without.
    /// </summary>
    public class MeterFromModifyValue : MeterTask
    {
        public MeterFromModifyValue(EventLog eventLog, PollTaskDefinition definition) : base(eventLog, definition)
        {
        }

        protected override long? GetValue(PrinterPollResult printer, long? current)
        {
            // Lifted multiplication: the result is null if either side is null. For example, 1500
            // with argument 2 becomes 3000.
            return current * Definition.Argument;
        }
    }
}
