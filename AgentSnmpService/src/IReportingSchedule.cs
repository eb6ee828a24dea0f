using System;

namespace Agent.SnmpService
{
	public interface IReportingSchedule
	{
		/// <summary>
		/// When the next report is due after the given outcomes; DateTime.MaxValue means never.
		/// </summary>
		DateTime GetNext(DateTime? lastSuccessfulReportAt, DateTime? lastFailedReportAt);
	}
}
