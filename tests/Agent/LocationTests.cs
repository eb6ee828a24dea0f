/*
 * Drives ConfigManager and CompositeAgentConfigServiceClient against the server these tests share
 * through the StandIns fixture. The first test sets a known and an unknown location on two
 * managers and watches their configuration status settle. The Received sink captures the location
 * that the known manager hands back. The second test sends one report through the client twice,
 * first without and then with an SMTP sender. It counts the report files under the shared store to
 * see which way each upload went.
 */
using System;
using System.IO;
using System.Threading;
using Agent.Data.Remote;
using Agent.SnmpService.Manager;
using Agent.SnmpService.Remote;
using _valrevel.SnmpReportDto;
using Server.Data.Dto;
using Xunit;

namespace Agent.Tests.Agent
{
    [Collection("stand-ins")]
    public class LocationTests
    {
        private readonly StandIns _standIns;

        public LocationTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        /// <summary>
        /// Keeps the last location ConfigManager passes to LocationSettingsChanged, so the test can
        /// read it once the status turns UpToDate.
        /// </summary>
        private class Received : IWhenLocationSettingsChanged
        {
            public LocationDto Location;

            public void LocationSettingsChanged(LocationDto location)
            {
                Location = location;
            }
        }

        [Fact]
        public void ConfigManager_fetches_the_location_from_the_server_and_tells_its_status()
        {
            var connection = new AgentConnectionSettings { UseSSL = false };
            var received = new Received();
            // The using blocks dispose both managers even when an assert fails, so neither
            // outlives the test.
            using (var known = new ConfigManager(() => new CompositeAgentConfigServiceClient(connection), received))
            using (var unknown = new ConfigManager(() => new CompositeAgentConfigServiceClient(connection), new Received()))
            {
                // Before SetLocation the manager has no location to fetch, so the status starts at
                // NoLocation.
                Assert.Equal(ConfigurationStatus.NoLocation, known.GetConfigurationStatus());
                known.SetLocation(Guid.Parse(StandIns.SampleLocation));
                // A fresh Guid matches no location on the server, so this manager should end at
                // NoConfiguration rather than UpToDate.
                unknown.SetLocation(Guid.NewGuid());

                DiscoveryTests.WaitFor(() => known.GetConfigurationStatus() == ConfigurationStatus.UpToDate, 20);
                Assert.Equal("Sample office", received.Location.Name);
                Assert.Equal("127.0.0.1-127.0.0.10", received.Location.Discovery.IpRanges[0]);
                // There is no status to wait for on the unknown manager, so a fixed pause gives
                // its fetch time to come back before the check.
                Thread.Sleep(1000);
                Assert.Equal(ConfigurationStatus.NoConfiguration, unknown.GetConfigurationStatus());
            }
        }

        [Fact]
        public void Reports_go_by_mail_only_when_smtp_is_on_and_set_up()
        {
            var location = Guid.NewGuid();
            var report = new Report { LocationId = location };
            // The test depends on no SMTP server answering on this port.
            var closedPort = LocalHttpServer.FreePort();
            var connection = new AgentConnectionSettings
            {
                UseSSL = false,
                EnableSmtpReports = true,
                Smtp = new AgentSmtpSettings { SmtpServer = "127.0.0.1", SmtpPort = closedPort },
                EmailReportsReceiver = "reports@example.org"
            };

            // SMTP on but without a sender: the report goes to the server.
            new CompositeAgentConfigServiceClient(connection).UploadLocationDtoReport(location, report);
            Assert.Single(Directory.GetFiles(Path.Combine(_standIns.Store, "reports"), location + "*"));

            // With a sender it goes to the SMTP server, here one that is not there.
            connection.Smtp.DefaultSender = "agent@example.org";
            Assert.Throws<System.Net.Mail.SmtpException>(() => new CompositeAgentConfigServiceClient(connection).UploadLocationDtoReport(location, report));
            // There is still exactly one file, so the failed SMTP send did not fall back to the
            // server upload.
            Assert.Single(Directory.GetFiles(Path.Combine(_standIns.Store, "reports"), location + "*"));
        }
    }
}
