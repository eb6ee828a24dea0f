/*
 * Chooses a report sender on each call from the current settings. With a location id, it builds a
 * fresh LocationSpecificReportsSender using a newly created config service; without one, it uses
 * NullReportsSender. It keeps its own busy slot and last result, so GetStatus reflects the sends
 * made through this object.
 */
using System;
using System.Threading.Tasks;
using Agent.Data.CollectedData;
using Agent.Data.Remote;
using Agent.SnmpService.Manager;
using Agent.SnmpService.Manager.Profiler;
using log4net;
using Shared.Interfaces;

namespace Agent.SnmpService
{
    public class ReportsSenderFactory : IReportsSender
    {
        private readonly object _lockObj = new object();
        private readonly IEnvironmentSettings _environmentSettings;
        /// <summary>
        /// The factory is invoked once per send, so each send gets the config service instance it
        /// returns at that moment.
        /// </summary>
        private readonly Func<IAgentConfigService> _agentConfigServiceFactory;
        private readonly IReportManager _reportManager;
        private readonly IPollingStorage _pollingStorage;
        private readonly IProfiler _profiler;

        private ReportSendingResult _sendingResult;
        private Guid? _reportingJobId;

        public ReportsSenderFactory(
            IEnvironmentSettings environmentSettings,
            Func<IAgentConfigService> agentConfigServiceFactory,
            IReportManager reportManager,
            IPollingStorage pollingStorage,
            IProfiler profiler
            )
        {
            _environmentSettings = environmentSettings;
            _agentConfigServiceFactory = agentConfigServiceFactory;
            _reportManager = reportManager;
            _pollingStorage = pollingStorage;
            _profiler = profiler;
        }

        public async Task<ReportSendingResult> TrySendReport(DateTime reportDate)
        {
            IReportsSender reportsSender;
            var jobId = Guid.NewGuid();

            lock (_lockObj)
            {
                // A second call while one is running returns null at once, before any sender is
                // built.
                if (_reportingJobId.HasValue)
                {
                    return null;
                }
                _reportingJobId = jobId;
            }
            try
            {
                // A new sender is created for each send, so a location change in the settings
                // takes effect on the next report.
                reportsSender = GetReportsSender();
                var result = await reportsSender.TrySendReport(reportDate).PreserveStackTrace();
                // Only non-null results are stored. For example, with no location configured the
                // result is null, and GetStatus still shows the last real send.
                if (result != null)
                {
                    _sendingResult = result;
                }
                return result;
            }
            finally
            {
                 // The slot is released in finally, so a throwing build or send does not leave
                 // IsBusy stuck true.
                 _reportingJobId = null;
            }
        }

        public ReportingStatus GetStatus()
        {
            return new ReportingStatus
            {
                IsBusy = _reportingJobId.HasValue,
                LastReportAt = _sendingResult?.Date,
                NextAt = null,
                PreviousReportSuccess = _sendingResult != null && _sendingResult.IsSuccess,
                PreviousReportStatus = _sendingResult?.Message
            };
        }

        private IReportsSender GetReportsSender()
        {
            // The location is read at each call rather than once in the constructor.
            var locationId = _environmentSettings.Settings.Connection.LocationId;
            if (locationId != null)
            {
                return new LocationSpecificReportsSender(locationId.Value, _agentConfigServiceFactory.Invoke(), _reportManager, _pollingStorage, _profiler);
            }

            return new NullReportsSender();
        }
    }
}
