/*
 * Checks two URL builders. GetUrlWithCorrectSSLSetting switches the scheme to match the SSL flag
 * and keeps only a non-default port. AutoUpdateUrls.CheckForUpdate builds the query from a setup
 * type and an optional id.
 */
using System;
using Agent.AutoUpdater;
using Xunit;

namespace Agent.Tests.Library
{
    public class SystemSettingsTests
    {
        [Fact]
        public void GetUrlWithCorrectSSLSetting_switches_the_scheme_and_drops_a_default_port()
        {
            var https = SystemSettings.GetUrlWithCorrectSSLSetting(new Uri("http://server.test/Service.svc"), true);
            // The first URL's implied port 80 does not follow it to https, while the explicit 8443
            // survives the switch to http.
            var customPort = SystemSettings.GetUrlWithCorrectSSLSetting(new Uri("https://server.test:8443/Service.svc"), false);
            // Called without the flag, an http URL on port 81 is expected back unchanged.
            var unchanged = SystemSettings.GetUrlWithCorrectSSLSetting(new Uri("http://server.test:81/x"));

            Assert.Equal("https://server.test/Service.svc", https.ToString());
            Assert.Equal("http://server.test:8443/Service.svc", customPort.ToString());
            Assert.Equal("http://server.test:81/x", unchanged.ToString());
        }

        [Fact]
        public void CheckForUpdate_url_adds_the_id_only_when_given()
        {
            var urls = new AutoUpdateUrls("http://updates.test/api");
            var id = Guid.Parse("6f1c2a52-7a4e-4a61-9d0b-2c8f0b3d1e11");

            // With no id the query holds only the type; given an id, it is appended as a second
            // parameter in its default string form.
            Assert.Equal("http://updates.test/api/CheckForUpdate?type=Installer", urls.CheckForUpdate(AgentSetupType.Installer));
            Assert.Equal("http://updates.test/api/CheckForUpdate?type=Archive&id=" + id, urls.CheckForUpdate(AgentSetupType.Archive, id));
        }
    }
}
