using System;
using System.Linq;
using Server.Data;

namespace Agent.SnmpService.Manager
{
    public class PeriodicScheduleTimeCalculator : IPeriodicScheduleTimeCalculator
    {
        /// <summary>
        /// Returns null, meaning never run, when no weekday is enabled or Frequency is zero.
        /// </summary>
        public DateTime? GetNextTime(IPeriodicScheduleConfig config, DateTime? dateFrom)
        {
            if (config.EnabledOnWeekdays.All(x => !x))
            {
                //All days blocked so polling will not work ever (array applies a Monday -> Sunday)
                return null;
            }

            if (config.Frequency == TimeSpan.Zero)
            {
                return null;
            }

            var now = DateTime.Now;

            if (!dateFrom.HasValue)
            {
                //Echo the last trigger start time, handy for calculating next time when agent has been restarted & wants to start next discovery after correct offset
                return GetNextTime(config, now - config.Frequency);
            }

            // Example: dateFrom 17:30, Frequency 1h, window 08:00–18:00 gives 18:30, which is past
            // the end on the same date, so the result moves to 08:00 the next day.
            var nextTime = dateFrom.Value + config.Frequency;
            
            var frequencyTimeStart = nextTime.Date + config.ActiveFrom.TimeOfDay;
            var frequencyTimeEnd = nextTime.Date + config.ActiveTo.TimeOfDay;

            if (nextTime < frequencyTimeStart)
            {
                nextTime = frequencyTimeStart;
            }
            else if (nextTime > frequencyTimeEnd)
            {
                // If adding Frequency already crossed midnight, the start time on that new day is
                // used.
                nextTime = nextTime.Date == dateFrom.Value.Date ? frequencyTimeStart.AddDays(1) : frequencyTimeStart;
            }

            //Find first day we can run
            while (!config.EnabledOnWeekdays[((int)nextTime.DayOfWeek + 6) % 7])
            {
                // Jumps to ActiveFrom on the following day; the index above maps Monday to 0 and
                // Sunday to 6 to match the array.
                nextTime = nextTime.Date.AddDays(1) + config.ActiveFrom.TimeOfDay;
            }

            // A time already in the past restarts the calculation from now minus Frequency. The
            // restart's own time is an earlier clock reading, so less than a second past counts as
            // now and ends it.
            if (nextTime < now.AddSeconds(-1))
            {
                return GetNextTime(config, now - config.Frequency);
            }

            return nextTime;
        }
    }
}
