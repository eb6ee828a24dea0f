/*
 * Connects the discovery executor to the periodic scheduler base. Permission to start comes from
 * the agent status, each run calls the executor's scan with the scheduler's cancellation token,
 * the end of a run is reported back to the agent status, and the status text is the executor's
 * progress string.
 */
using System.Reflection;
using Agent.SnmpService.Manager.Discoverer;
using log4net;

namespace Agent.SnmpService.Manager
{
	public class DiscoveryScheduler : PeriodicalScheduler, IDiscoveryScheduler
	{
		private static readonly ILog TypeLog = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		private readonly IDiscoveryExecutor _devicesScanner;
		private readonly IAgentStatus _agentStatus;

		protected override ILog Log
		{
			get { return TypeLog; }
		}

		public DiscoveryScheduler(
			IDiscoveryExecutor devicesScanner
			, IDiscoveryConfiguration configuration
			, IAgentStatus agentStatus)
			: base(configuration)
		{
			_devicesScanner = devicesScanner;
			_agentStatus = agentStatus;
		}

		/// <summary>
		/// The agent status decides whether a discovery run may begin. Its false result is passed
		/// straight back to the base class.
		/// </summary>
		protected override bool TryStart()
		{
			return _agentStatus.TryStartingDiscovery();
		}

		protected override void DoWork(System.Threading.CancellationToken token)
		{
			_devicesScanner.RunScan(token);
		}

		protected override void OnScanFinished()
		{
			_agentStatus.FinishDiscovery();
		}

		protected override string GetStatusDescription()
		{
			// This can be null when no scan has counted any addresses.
			return _devicesScanner.GetStatus();
		}
	}
}
