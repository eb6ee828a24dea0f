/*
 * This report sender does nothing: sending returns a completed task with a null result, and the
 * status never shows busy.
 */
using System.Threading.Tasks;
using Agent.Data.CollectedData;
using Agent.Data.Remote;

namespace Agent.SnmpService
{
    public class NullReportsSender : IReportsSender
    {
        public Task<ReportSendingResult> TrySendReport(System.DateTime reportDate)
        {
            return TaskEx.FromResult<ReportSendingResult>(null);
        }

        public ReportingStatus GetStatus()
        {
            return new ReportingStatus
            {
                IsBusy = false
            };
        }
    }
}
