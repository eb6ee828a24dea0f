/*
 * Builds request URLs by appending relative paths to a server base url. Account ids, data
 * collector ids and IP range endpoints are formatted into the path.
 */
using System;
using System.Net;

namespace Agent.ControlPanel.Services
{
    public class PrintingInsightsUrls
    {
        private readonly string _serverUrl;


        public PrintingInsightsUrls(string serverUrl)
        {
            // A trailing slash is ensured so the paths join cleanly: "base" and "base/" both yield
            // "base/Accounts/...". A null serverUrl throws here.
            if (!serverUrl.EndsWith("/"))
                serverUrl += "/";
            _serverUrl = serverUrl;
        }

        public string DataCollectors(Guid accountId)
        {
            return (_serverUrl + string.Format("Accounts/{0}/DataCollectors", accountId));
        }

        public string DataCollector(Guid accountId, Guid dataCollectorId)
        {
            return (_serverUrl + string.Format("Accounts/{0}/DataCollectors/{1}", accountId, dataCollectorId));
        }

        public string DataCollector(Guid dataCollectorId)
        {
            return (_serverUrl + string.Format("DataCollectors/{0}", dataCollectorId));
        }

        public string DataCollectorIpRange(Guid accountId, Guid dataCollectorId, IPAddress from, IPAddress to)
        {
            return (_serverUrl + string.Format("Accounts/{0}/DataCollectors/{1}/IpRanges/{2}-{3}/", accountId, dataCollectorId, from, to));
        }
    }
}
