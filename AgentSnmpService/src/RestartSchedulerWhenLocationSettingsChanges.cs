using System.Threading.Tasks;
using Agent.Data.Remote;
using Agent.SnmpService.Manager;
using Server.Data.Dto;

namespace Agent.SnmpService
{
	/// <summary>
	/// Each new location settings stop the running periodical job and start one for the new
	/// settings.
	/// </summary>
	public class RestartSchedulerWhenLocationSettingsChanges : IWhenLocationSettingsChanged, System.IDisposable
	{
		private readonly System.Func<LocationDto, IPeriodicalScheduler> _schedulerFactory;
		private IPeriodicalScheduler _scheduler;

		public RestartSchedulerWhenLocationSettingsChanges(System.Func<LocationDto, IPeriodicalScheduler> schedulerFactory)
		{
			_schedulerFactory = schedulerFactory;
		}

		public void LocationSettingsChanged(LocationDto location)
		{
			var previous = _scheduler;
			// Stopping waits for a running job, so it goes on in the background.
			if (previous != null)
				Task.Factory.StartNew(previous.Dispose);
			Location = location;
			_scheduler = _schedulerFactory(location);
			_scheduler.Start();
		}

		/// <summary>The settings the job runs with; null until the first arrive.</summary>
		public LocationDto Location { get; private set; }

		/// <summary>Null until the first location settings arrive.</summary>
		public PeriodicalTaskStatus GetStatus()
		{
			return _scheduler?.GetStatus();
		}

		public void ForceNow()
		{
			_scheduler?.ForceNow();
		}

		/// <summary>Stops the running job and waits for it.</summary>
		public void Dispose()
		{
			_scheduler?.Dispose();
		}
	}
}
