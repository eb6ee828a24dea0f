/*
 * Wraps one location's polling settings for the SNMP agent. Reader and vendor lookups are passed
 * on to the agent config service, and reader requests also carry the optional data collector id.
 * The next run time comes from the location's polling schedule. A failed reader lookup is logged
 * and returns an empty list, so callers never see that exception.
 */
using System;
using System.Collections.Generic;
using Agent.Data.CollectedData;
using log4net;
using Server.Data;
using Server.Data.Dto;
using Server.Data.PollTasks;
using QuaroRen.Extensions;
using Shared.Interfaces;

namespace Agent.SnmpService.Manager
{
	public class PollingConfiguration : ConfigurationBase, IPollingConfiguration
	{
		public PollingConfiguration(LocationDto location, IAgentConfigService agentConfigService, bool enableAutomaticPolling, IPeriodicScheduleTimeCalculator scheduleTimeCalculator, Guid? dataCollectorId) : base(location)
		{
			_dataCollectorId = dataCollectorId;
			_agentConfigService = agentConfigService;
			_enableAutomaticPolling = enableAutomaticPolling;
			_scheduleTimeCalculator = scheduleTimeCalculator;
		}

		public List<PollTaskDefinition> GetReadersFor(string printerKey, string sysObjectId, string agentVersion)
		{
			var pollTaskDefinitions = new List<PollTaskDefinition>();
			
			try
			{
				// On an exception this assignment is skipped, so the empty list created above is
				// returned.
				pollTaskDefinitions = _agentConfigService.GetReadersFor(printerKey, sysObjectId, agentVersion, _dataCollectorId);
			}
			catch (Exception ex)
			{
				Log.Error($"Error occured while getting readers for {printerKey}. Details: {ex}");
			}

			return pollTaskDefinitions;
		}

		public override DateTime GetNextRunAt(DateTime? lastRunAt)
		{
			// DateTime.MaxValue means no scheduled run; it is used both when automatic polling is
			// off and when the calculator returns null.
			if (!_enableAutomaticPolling) return DateTime.MaxValue;
			return _scheduleTimeCalculator.GetNextTime(Location.Pooling, lastRunAt) ?? DateTime.MaxValue;
		}

		public Dictionary<string, string> GetVendors()
		{
			return _agentConfigService.GetVendors();
		}

		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		private readonly IAgentConfigService _agentConfigService;
		private readonly bool _enableAutomaticPolling;
		private readonly IPeriodicScheduleTimeCalculator _scheduleTimeCalculator;
		private readonly Guid? _dataCollectorId;

		public LocationDto LocationConfig => Location;
	}
}
