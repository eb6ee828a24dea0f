/*
 * Decides when the next report is due from the times of the last successful and last failed
 * reports. Regular times come from a calculator applied to the reporting settings.
 */
using System;
using Agent.SnmpService.Manager;
using Server.Data;

namespace Agent.SnmpService
{
	public class ReportingSchedule : IReportingSchedule
	{
		private readonly ReportingSettings _reportingSettings;
		private readonly IPeriodicScheduleTimeCalculator _scheduleTimeCalculator;

		public ReportingSchedule(ReportingSettings reportingSettings, IPeriodicScheduleTimeCalculator scheduleTimeCalculator)
		{
			_reportingSettings = reportingSettings;
			_scheduleTimeCalculator = scheduleTimeCalculator;
		}

		public DateTime GetNext(DateTime? lastSuccessfulReportAt, DateTime? lastFailedReportAt)
		{
			// With no report history at all, a report is due immediately.
			if (!lastSuccessfulReportAt.HasValue && !lastFailedReportAt.HasValue)
				return DateTime.Now;

			if (lastFailedReportAt.HasValue)
			{
				// A failure newer than the last success, or with no success yet, takes the retry
				// path; an older failure is ignored.
				if (!lastSuccessfulReportAt.HasValue || lastFailedReportAt.Value > lastSuccessfulReportAt.Value)
				{
					return GetRepeatTimeForFailedReport(lastFailedReportAt.Value);
				}
			}

			var nextTime = _scheduleTimeCalculator.GetNextTime(_reportingSettings, lastSuccessfulReportAt);
			// A null from the calculator means no next time and is mapped to DateTime.MaxValue.
			return nextTime ?? DateTime.MaxValue;
		}

		private DateTime GetRepeatTimeForFailedReport(DateTime value)
		{
			var date =  _scheduleTimeCalculator.GetNextTime(_reportingSettings, value) ?? DateTime.MaxValue;
			// The retry is capped at two hours after the failure. A failure at 10:00 with the next
			// slot at 18:00 retries at 12:00, while a slot at 11:00 is kept.
			if (date > value.AddHours(2.0))
			{
				date = value.AddHours(2.0);
			}

			return date;
		}
	}
}
