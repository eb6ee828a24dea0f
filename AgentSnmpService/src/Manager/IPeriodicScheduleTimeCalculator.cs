using System;
using Server.Data;

namespace Agent.SnmpService.Manager
{
    public interface IPeriodicScheduleTimeCalculator
    {
        /// <summary>
        /// The next run of the schedule after dateFrom; null when it never runs.
        /// </summary>
        DateTime? GetNextTime(IPeriodicScheduleConfig config, DateTime? dateFrom);
    }
}
