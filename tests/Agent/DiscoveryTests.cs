using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Agent.AutoUpdater;
using Agent.Data.Remote;
using Agent.SnmpService;
using Agent.SnmpService.Manager;
using Agent.SnmpService.Manager.Discoverer;
using Agent.SnmpService.Manager.Profiler;
using Lextm.SharpSnmpLib;
using Server.Data;
using Server.Data.Dto;
using Xunit;

namespace Agent.Tests.Agent
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another and hands them the collection's
    /// fixture, which is how the constructor receives StandIns.
    /// </summary>
    [Collection("stand-ins")]
    public class DiscoveryTests
    {
        private readonly StandIns _standIns;

        public DiscoveryTests(StandIns standIns)
        {
            _standIns = standIns;
        }

        /// <summary>
        /// The settings are applied through the control interface after Start, as a running agent
        /// would receive them: no SSL, the sample location, and auto-update off.
        /// </summary>
        public static AgentApplication StartAtSampleLocation(out IAgentControlInterface control)
        {
            var application = StartTests.Build(out control);
            var settings = AgentSettings.Default;
            settings.Connection.UseSSL = false;
            settings.Connection.LocationId = Guid.Parse(StandIns.SampleLocation);
            settings.EnableAutoUpdate = false;
            application.Start();
            control.TryChangeSettings(settings);
            return application;
        }

        /// <summary>
        /// The condition is tested before any sleep, so a condition that already holds returns at
        /// once; otherwise it polls every 500 ms and fails the test once the given seconds, 40 by
        /// default, have passed.
        /// </summary>
        internal static void WaitFor(Func<bool> condition, int seconds = 40)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(500);
            }
        }

        [Fact]
        public void The_started_agent_discovers_the_printers_of_its_location()
        {
            var application = StartAtSampleLocation(out var control);
            try
            {
                // PreviousRunAt becomes non-null only after a discovery run has finished, so the
                // checks below see complete results.
                WaitFor(() => control.GetDiscoveryStatus().PreviousRunAt != null);

                var printers = control.GetDiscoveredDevices().OrderBy(p => p.IpAddress.ToString()).ToList();
                Assert.Equal(new[] { "127.0.0.2", "127.0.0.3" }, printers.Select(p => p.IpAddress.ToString()));
                Assert.Equal(new[] { "1.3.6.1.4.1.11.2.3.9.1", "1.3.6.1.4.1.641.1.5.7" }, printers.Select(p => p.SysObjectId));
                // The MAC address text is 12 hex digits with no separators.
                Assert.Equal(new[] { "001B783A5C01", "0021B74D229E" }, printers.Select(p => p.MacAddress.ToString()));
                Assert.Contains("Lexmark MS521dn", printers[1].PrinterKey);
                // A finished run must also have scheduled the next one in the future.
                Assert.True(control.GetDiscoveryStatus().NextRunAt > DateTime.Now);
                // Other tests may register the same models too, so the sent models are looked for by name.
                var models = Directory.GetFiles(Path.Combine(_standIns.Store, "models")).Select(File.ReadAllText).ToList();
                Assert.Contains(models, m => m.Contains("\"ModelName\":\"HP Color LaserJet MFP M479fdw\""));
                Assert.Contains(models, m => m.Contains("\"ModelName\":\"Lexmark MS521dn\""));
            }
            finally
            {
                application.Stop();
            }
        }

        [Fact]
        public void A_printer_outside_a_changed_range_is_hidden()
        {
            // A new database file per test, named with a Guid, keeps earlier scans from leaving
            // visible discoveries behind.
            var database = new SQLiteDatabase(Path.Combine(Path.GetTempPath(), "agent-discovery-" + Guid.NewGuid()));
            database.Open();
            var storage = new SQLiteDiscoveriesStorage(database);
            // The range covers the two sample printers at .2 and .3; the assertion below expects
            // exactly these two of the three addresses to answer.
            var location = new LocationDto { Discovery = new DiscoverySettings { IpRanges = { "127.0.0.2-127.0.0.4" }, Communities = { "public" }, Frequency = TimeSpan.FromMinutes(1) } };

            Scan(database, storage, location);
            Assert.Equal(2, storage.GetVisibleDiscoveries().Count);

            // Narrowing the range to start at .3 must hide the .2 printer found by the earlier
            // scan.
            location.Discovery.IpRanges[0] = "127.0.0.3-127.0.0.4";
            Scan(database, storage, location);
            Assert.Equal("127.0.0.3", storage.GetVisibleDiscoveries().Single().IpAddress.ToString());
        }

        [Fact]
        public void Printers_of_two_communities_stay_visible_until_their_own_community_misses_them()
        {
            var office = _standIns.Start("Printer", "StandInPrinter.exe", $"{Path.Combine(StandIns.Stubs, "data", "printer-color.txt")} 127.0.0.5 161 office");
            Thread.Sleep(3000);
            var database = new SQLiteDatabase(Path.Combine(Path.GetTempPath(), "agent-discovery-" + Guid.NewGuid()));
            database.Open();
            var storage = new SQLiteDiscoveriesStorage(database);
            var location = new LocationDto { Discovery = new DiscoverySettings { IpRanges = { "127.0.0.2-127.0.0.5" }, Communities = { "public", "office" }, Frequency = TimeSpan.FromMinutes(1) } };
            Func<string[]> visible = () => storage.GetVisibleDiscoveries().Select(p => p.IpAddress.ToString()).OrderBy(ip => ip).ToArray();

            Scan(database, storage, location);
            Assert.Equal(new[] { "127.0.0.2", "127.0.0.3", "127.0.0.5" }, visible());

            // Waiting for the exit makes sure the next scan gets no reply from .5, so its printer
            // must drop out of view.
            office.Kill();
            office.WaitForExit();
            Scan(database, storage, location);
            Assert.Equal(new[] { "127.0.0.2", "127.0.0.3" }, visible());

            // A community no longer asked leaves none to find its printers.
            location.Discovery.Communities.Remove("public");
            Scan(database, storage, location);
            Assert.Empty(visible());
        }

        [Fact]
        public void A_discoverer_asks_its_own_port_on_every_run()
        {
            var printer = _standIns.Start("Printer", "StandInPrinter.exe", $"{Path.Combine(StandIns.Stubs, "data", "printer-mono.txt")} 127.0.0.4 16161");
            Thread.Sleep(3000);
            try
            {
                // SNMP v1, community public, port 16161 instead of 161, and 200 ms per request.
                var discoverer = BlockingDiscoverer.Factory.Create(VersionCode.V1, "public", 16161, TimeSpan.FromMilliseconds(200));
                // The printer comes last, more than the 2.5 s given to late replies after the first send.
                var addresses = Enumerable.Range(10, 20).Select(i => IPAddress.Parse("127.0.1." + i)).Concat(new[] { IPAddress.Parse("127.0.0.4") }).ToList();
                // Two runs with the same discoverer check that the second run still queries port
                // 16161.
                for (var run = 0; run < 2; run++)
                    Assert.Equal("127.0.0.4", discoverer.Discover(addresses, CancellationToken.None).Discoveries.Single().Ip.Address.ToString());
            }
            finally
            {
                printer.Kill();
            }
        }

        [Fact]
        public void A_device_without_an_object_id_resolves_to_no_model()
        {
            var data = Path.GetTempFileName();
            // The data file holds one OID, type and value per line; only sysDescr is given, so the
            // device has no sysObjectID.
            File.WriteAllText(data, "1.3.6.1.2.1.1.1.0 STRING Print server without an object id\n");
            var device = _standIns.Start("Printer", "StandInPrinter.exe", $"{data} 127.0.0.6");
            Thread.Sleep(3000);
            try
            {
                var model = new ModelDescriptorResolver(new SnmpChannelFactory()).Resolve(IPAddress.Parse("127.0.0.6"), "public");

                Assert.False(model.SysObjectIdIsValid);
                // The key has an empty object id before the comma and the sysDescr text after it.
                Assert.Equal("(,Print server without an object id)", model.PrinterKey);
            }
            finally
            {
                device.Kill();
            }
        }

        /// <summary>
        /// Runs one complete scan synchronously with a cancellation token that never fires.
        /// </summary>
        private static void Scan(IDatabase database, IDiscoveriesStorage storage, LocationDto location)
        {
            // Joined as DiscoverySchedulerFactory joins the executor.
            var channels = new SnmpChannelFactory();
            // The same SnmpChannelFactory instance is shared by the model resolver and the
            // executor.
            new DiscoveryExecutor(new DefaultDiscoveryFactory(database), storage,
                new DiscoveryConfiguration(location, new PeriodicScheduleTimeCalculator()), new Profiler(),
                new MacAddressResolver(new NetworkInterfaceSnmpQuery()), new ModelDescriptorResolver(channels), channels,
                new ModelsRegistry(SystemSettings.ModelsDirectoryApiEndpoint)).RunScan(CancellationToken.None);
        }
    }
}
