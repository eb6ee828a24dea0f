/*
 * Builds printing insights URLs by appending to a settable base address. Unlike
 * HttpAgentServerUrls, nothing normalises the base: any value assigned to
 * PrintingInsightsServerUrl must end in a slash, or the paths join without one.
 */
using System;
using System.Net;

namespace Agent.ControlPanel.Services
{
	public class PrintingInsightsUrls
	{
		public string PrintingInsightsServerUrl { get; set; } = "https://webapps.vendor.example/eip-bff/printingInsights/";
		public string DataCollectors(Guid accountId) => PrintingInsightsServerUrl + $"accounts/{accountId}/dataCollectors/";
		public string DataCollectors() => PrintingInsightsServerUrl + "dataCollectors/";
		/// <summary>
		/// Account-scoped form. The overload below addresses the same collector by id alone.
		/// </summary>
		public string DataCollector(Guid accountId, Guid dataCollectorId) => PrintingInsightsServerUrl + $"accounts/{accountId}/dataCollectors/{dataCollectorId}/";
		public string DataCollector(Guid dataCollectorId) => PrintingInsightsServerUrl + $"dataCollectors/{dataCollectorId}/";
		public string DataCollectorIpRange(Guid accountId, Guid dataCollectorId, IPAddress from, IPAddress to) => PrintingInsightsServerUrl + $"accounts/{accountId}/dataCollectors/{dataCollectorId}/ipRanges/{from}-{to}/";
	}
}
