using System;
using System.Threading;
using Agent.Data.Remote;

namespace Agent.SnmpService.Manager
{
	public interface IDiscoveryExecutor
	{
		void RunScan(CancellationToken cancellation);

		/// <summary>Progress of the running scan; null while none is sized.</summary>
		string GetStatus();
	}

	/// <summary>
	/// Runs a job on the times its configuration gives; ForceNow runs it at once.
	/// </summary>
	public interface IPeriodicalScheduler : IDisposable
	{
		void Start();
		void ForceNow();
		PeriodicalTaskStatus GetStatus();
	}

	public interface IDiscoveryScheduler : IPeriodicalScheduler
	{
	}

	/// <summary>
	/// What a periodical job reads of its location's settings.
	/// </summary>
	public interface IConfigurationBase
	{
		/// <summary>DateTime.MaxValue when the job never runs.</summary>
		DateTime GetNextRunAt(DateTime? lastRunAt);

		Server.Data.ThroughputUsage GetThroughputUsage();
	}
}
