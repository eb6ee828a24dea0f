/*
 * A reporting schedule that always answers DateTime.MaxValue, so reporting never comes due.
 */
using System;

namespace Agent.SnmpService
{
	public class NeverReportingSchedule : IReportingSchedule
	{
		public DateTime GetNext(DateTime? lastSuccessfulReportAt, DateTime? lastFailedReportAt)
		{
			return DateTime.MaxValue;
		}
	}
}
