using System;

namespace Agent.SnmpService.Manager.Profiler
{
	/// <summary>
	/// Collects the agent's timing and traffic samples by job; Dispose ends the collection.
	/// </summary>
	public interface IProfiler : IDisposable
	{
		DiscoveryChannels Discovery { get; }
		PollingChannels Polling { get; }
		ReportChannels Report { get; }

		void Start();
	}
}
