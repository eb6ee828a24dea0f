using System;
using System.Threading.Tasks;
using Agent.Data.Remote;

namespace Agent.SnmpService
{
	public interface IReportsSender
	{
		/// <summary>
		/// Sends the newest unsent poll finished before reportDate. Null when nothing was tried
		/// (another send is running, or no location is set).
		/// </summary>
		Task<ReportSendingResult> TrySendReport(DateTime reportDate);

		ReportingStatus GetStatus();
	}
}
