/*
 * Checks that HttpAgentServerUrls builds the same data collector paths whether or not the base URL
 * ends with a slash.
 */
using System;
using System.Net;
using Agent.ControlPanel.Services;
using Xunit;

namespace Agent.Tests.ControlPanel
{
    public class HttpAgentServerUrlsTests
    {
        [Fact]
        public void Paths_hang_under_the_server_url_with_or_without_its_trailing_slash()
        {
            var id = Guid.Parse("6b3c1a52-52f4-4c43-9a43-2a1b1f0d0c11");
            var from = IPAddress.Parse("10.0.0.1");
            var to = IPAddress.Parse("10.0.0.254");

            // Both base forms must give identical URLs, with no doubled or missing slash after the
            // base.
            foreach (var urls in new[] { new HttpAgentServerUrls("https://server.test/api"), new HttpAgentServerUrls("https://server.test/api/") })
            {
                Assert.Equal("https://server.test/api/DataCollectors/" + id + "/IpRanges", urls.DataCollectorIpRanges(id));
                Assert.Equal("https://server.test/api/DataCollectors/" + id + "/ScannedDnsNames", urls.DataCollectorScannedDnsNames(id));
                // A single range adds both addresses joined by a dash and ends with a slash,
                // unlike the list paths.
                Assert.Equal("https://server.test/api/DataCollectors/" + id + "/IpRanges/10.0.0.1-10.0.0.254/", urls.DataCollectorIpRange(id, from, to));
            }
        }
    }
}
