/*
 * Plugs the polling scanner into PeriodicalScheduler. TryStart asks the shared agent status for
 * permission, DoWork runs the scan with the scheduler's token, and OnScanFinished hands the
 * permission back. Status text comes from the scanner.
 */
using System.Reflection;
using log4net;

namespace Agent.SnmpService.Manager
{
	public class PollingScheduler : PeriodicalScheduler, IPollingScheduler
	{
		private static readonly ILog TypeLog = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		private readonly IPollingScanner _pollingScanner;
		private readonly IAgentStatus _agentStatus;

		protected override ILog Log
		{
			get { return TypeLog; }
		}

		public PollingScheduler(IPollingScanner pollingScanner, IPollingConfiguration configuration, IAgentStatus agentStatus)
			: base(configuration)
		{
			_pollingScanner = pollingScanner;
			_agentStatus = agentStatus;
		}

		/// <summary>
		/// A poll starts only when the shared agent status grants it, so it never overlaps a
		/// discovery.
		/// </summary>
		protected override bool TryStart()
		{
			return _agentStatus.TryStartingPolling();
		}

		protected override void DoWork(System.Threading.CancellationToken token)
		{
			_pollingScanner.DoWork(token);
		}

		/// <summary>
		/// Returns the polling slot taken by TryStart to the shared agent status, so a later
		/// discovery or poll can be granted.
		/// </summary>
		protected override void OnScanFinished()
		{
			_agentStatus.FinishPolling();
		}

		protected override string GetStatusDescription()
		{
			return _pollingScanner.GetStatusDescription();
		}
	}
}
