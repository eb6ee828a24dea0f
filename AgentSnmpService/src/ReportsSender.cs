/*
 * Sends one report for a fixed location. A thread-pool task claims a busy slot and takes the
 * stored poll for the requested date. It builds a report DTO up to that poll, uploads it through
 * the config service and marks the poll as sent. The profiler records the time of the whole send
 * and of the upload alone. The last result is kept for GetStatus, which reports whether a send is
 * running and how the previous one ended.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Agent.Data.CollectedData;
using Agent.Data.Remote;
using Agent.SnmpService.Manager;
using Agent.SnmpService.Manager.Profiler;
using _valrevel.SnmpReportDto;
using log4net;
using Shared.Interfaces;

namespace Agent.SnmpService
{
    public class LocationSpecificReportsSender : IReportsSender
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// This guards the check-and-set of _reportingJobId, so two concurrent calls cannot both
        /// claim the slot.
        /// </summary>
        private readonly object _lockObj = new object();
        private readonly Guid _locationId;
        private readonly IAgentConfigService _agentConfigService;
        private readonly IReportManager _reportManager;
        private readonly IPollingStorage _pollingStorage;
        private readonly IProfiler _profiler;

        /// <summary>
        /// This is non-null while a send runs; only HasValue is read, never the Guid itself.
        /// </summary>
        private Guid? _reportingJobId;
        private ReportSendingResult _sendingResult;

        public LocationSpecificReportsSender(Guid locationId, IAgentConfigService agentConfigService, IReportManager reportManager, IPollingStorage pollingStorage, IProfiler profiler)
        {
            _locationId = locationId;
            _agentConfigService = agentConfigService;
            _reportManager = reportManager;
            _pollingStorage = pollingStorage;
            _profiler = profiler;
        }

        public async Task<ReportSendingResult> TrySendReport(DateTime reportDate)
        {
            // Whatever the task returns replaces _sendingResult, including the null of a refused
            // call.
            _sendingResult = await Task.Factory.StartNew(() =>
            {
                var jobId = Guid.NewGuid();
                lock (_lockObj)
                {
                    if (_reportingJobId.HasValue)
                    {
                        // A send is already in progress, so this call returns null without
                        // touching storage.
                        return null;
                    }
                    _reportingJobId = jobId;
                }

                try
                {
                    Log.Info("Report sending start");
                    var lastPoll = _pollingStorage.GetLastPollBefore(reportDate);
                    // If storage has no poll, nothing is uploaded and a failed result carrying the
                    // requested date is returned.
                    if (lastPoll != null)
                    {
                        SendReport(lastPoll);
                        // The result date is the poll's ReportDate, or the current time when the
                        // poll has none.
                        return new ReportSendingResult(true, "Report sent successfully", lastPoll.ReportDate ?? DateTime.Now);
                    }

                    Log.Warn("No data collected for poll");
                    return new ReportSendingResult(false, "No data collected yet", reportDate); 
                }
                catch (Exception ex)
                {
                    // An exception from building, uploading or marking is logged and becomes a
                    // failed result, so the caller gets a value rather than an exception.
                    Log.Error("Error sending report", ex);
                    return new ReportSendingResult(false, "Error sending report", reportDate);
                }
                finally
                {
                    // The slot is released in finally, so it is freed after a success, after
                    // finding no data and after an error.
                    _reportingJobId = null;
                    Log.Info("Report sending end");
                }
            }).PreserveStackTrace();
            
            return _sendingResult;
        }

        /// <summary>
        /// NextAt is always null. LastReportAt, the success flag and the message come from the last
        /// stored result, so they are empty before any send.
        /// </summary>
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

        private void SendReport(Poll lastPoll)
        {
            // The outer timer covers building, uploading and marking; MarkAsSent runs only if the
            // upload returns without throwing.
            using (new ElapsedTimeProfiler(result => _profiler.Report.Time.AddSample(new TimeSpanSample(result))))
            {
                DoSendReport(lastPoll);
                _pollingStorage.MarkAsSent(lastPoll);
            }
        }

        private void DoSendReport(Poll lastPoll)
        {
            // The report is built before the inner timer starts, so WcfTime measures only the
            // upload call.
            Report reportDto = _reportManager.GenerateDtoReportUntil(_locationId, lastPoll);
            using (new ElapsedTimeProfiler(span => _profiler.Report.WcfTime.AddSample(new TimeSpanSample(span))))
            {
                _agentConfigService.UploadLocationDtoReport(_locationId, reportDto);
            }
        }
    }

    /// <summary>
    /// This declares no members of its own; it only derives from the empty abstract XMessage.
    /// </summary>
    internal class SendReport : XMessage
    {

    }

    internal abstract class XMessage
    {
    }
}
