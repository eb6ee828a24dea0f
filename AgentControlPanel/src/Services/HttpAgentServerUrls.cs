/*
 * Builds the agent server's data collector URLs from one base address, which is normalised to end
 * in a slash.
 */
using System;
using System.Net;

namespace Agent.ControlPanel.Services
{
	public class HttpAgentServerUrls
	{
		private readonly string _serverUrl;

		public HttpAgentServerUrls(string serverUrl)
		{
			// Throws NullReferenceException on a null serverUrl. A base ending in "/api" becomes
			// "/api/", so the relative paths join without a doubled or missing slash.
			if (!serverUrl.EndsWith("/"))
				serverUrl += "/";
			_serverUrl = serverUrl;
		}

		public string DataCollectorIpRanges(Guid dataCollectorId) => _serverUrl + $"DataCollectors/{dataCollectorId}/IpRanges";
		public string DataCollectorScannedDnsNames(Guid dataCollectorId) => _serverUrl + $"DataCollectors/{dataCollectorId}/ScannedDnsNames";
		public string DataCollectorIpRange(Guid dataCollectorId, IPAddress from, IPAddress to) => _serverUrl + $"DataCollectors/{dataCollectorId}/IpRanges/{from}-{to}/";
	}
}
