/*
 * Reacts to location settings changes by replacing the running periodic reports sender with a new
 * one built for that location. The old sender is stopped and disposed on a background task, so the
 * notification does not wait for it. Only the latest sender is tracked, both for next-report
 * queries and for disposal.
 */
using System;
using System.Threading.Tasks;
using Agent.SnmpService.Manager;
using Server.Data.Dto;

namespace Agent.SnmpService
{
	public class RestartReportingWhenLocationsSettingsChanges : IWhenLocationSettingsChanged, IDisposable
	{
		private readonly IReportsSender _reportsSender;
		private readonly bool _enableAutomaticReportsSending;
		private readonly IPeriodicScheduleTimeCalculator _scheduleTimeCalculator;
		private PeriodicalReportsSender _periodicalReportsSender;

		public RestartReportingWhenLocationsSettingsChanges(IReportsSender reportsSender,
			bool enableAutomaticReportsSending, 
			IPeriodicScheduleTimeCalculator scheduleTimeCalculator)
		{
			_reportsSender = reportsSender;
			_enableAutomaticReportsSending = enableAutomaticReportsSending;
			_scheduleTimeCalculator = scheduleTimeCalculator;
		}

		public void LocationSettingsChanged(LocationDto location)
		{
			if (_periodicalReportsSender != null)
			{
				// The local copy keeps the background task on the old sender after the field is
				// reassigned below.
				var previousSender = _periodicalReportsSender;
				Task.Factory.StartNew(() =>
				{
					previousSender.Stop();
					previousSender?.Dispose();
				});
			}

			// When automatic sending is disabled, a schedule that never comes due is used and
			// location.Reporting is not read.
			var schedule = !_enableAutomaticReportsSending ? (IReportingSchedule)new NeverReportingSchedule() : new ReportingSchedule(location.Reporting, _scheduleTimeCalculator);
			_periodicalReportsSender = new PeriodicalReportsSender(schedule, _reportsSender);
			_periodicalReportsSender.Start();
		}

		public DateTime? GetNextReportDate()
		{
			return _periodicalReportsSender?.NextReportAt;
		}

		public void Dispose()
		{
			_periodicalReportsSender?.Dispose();
		}
	}
}
