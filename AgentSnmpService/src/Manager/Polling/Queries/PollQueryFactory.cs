using System;
using System.Diagnostics;
using Server.Data.PollTasks;

namespace Agent.SnmpService.Manager.Polling.Queries
{
    public static class PollQueryFactory
    {
        /// <summary>
        /// Picks the query class from the task type; the force and modify variants are built
        /// without the SNMP query factory.
        /// </summary>
        public static IPollQuery CreateTaskFor(ISnmpQueryFactory snmpQueryFactory, EventLog eventLog, PollTaskDefinition definition)
        {
            switch (definition.Type)
            {
                case PollTaskType.ValueFromOid:
                    return new MeterFromOidQuery(snmpQueryFactory, eventLog, definition);

                case PollTaskType.ValueFromMultipleOids:
                    return new MeterFromMultiOidQuery(snmpQueryFactory, eventLog, definition);

                case PollTaskType.ForceValue:
                    return new MeterFromForceValue(eventLog, definition);

                case PollTaskType.ModifyValue:
                    return new MeterFromModifyValue(eventLog, definition);
                // Any other task type throws ArgumentException.
                default:
                    throw new ArgumentException();
            }
        }
    }
}
