/*
 * Compares two ways of polling one printer. TransactionalPoller works from a full MIB snapshot,
 * and PollPrinterQuery queries the printer directly. Both share the poll, the SNMP channel
 * factory, the vendor map, the MAC resolver and an empty poll table. Describe flattens each result
 * into one string, so any field that differs shows up in a single assert. A second test walks a
 * v2c agent with FullMibSnmpQuery and expects as many entries as the printer-mono data file has
 * data lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Agent.Data.CollectedData;
using Agent.SnmpService.Manager;
using Agent.SnmpService.Manager.Polling;
using Agent.SnmpService.Manager.Polling.Queries;
using Agent.SnmpService.TransactionalPolling;
using Lextm.SharpSnmpLib;
using Server.Data.PollTasks;
using Xunit;

namespace Agent.Tests.Agent
{
    [Collection("stand-ins")]
    public class TransactionalPollingTests
    {
        [Fact]
        public void The_full_mib_snapshot_poll_agrees_with_the_plain_poll()
        {
            // A Guid in the file name keeps this database apart from other runs.
            var database = new SQLiteDatabase(Path.Combine(Path.GetTempPath(), "agent-tp-" + Guid.NewGuid()));
            database.Open();
            var poll = new DefaultPollFactory(database).CreatePoll();
            var printer = new DiscoveredPrinter(IPAddress.Parse("127.0.0.2"), "public") { Id = 1 };
            var channels = new SnmpChannelFactory();
            var model = new ModelDescriptorResolver(channels).Resolve(printer.IpAddress, printer.Community);
            // The poll table is empty, so no server poll task alters either result and both paths
            // compare their readings as read.
            var table = new PollTable(new List<PollTaskDefinition>());
            var vendors = new Dictionary<string, string> { { "11", "HP" } };
            var macs = new MacAddressResolver(new NetworkInterfaceSnmpQuery());

            var snapshot = TransactionalPoller.Poll(poll, printer, model, new EventLog(), table, vendors, macs, channels);
            // The plain result is seeded with the SysObjectId the snapshot found, so both polls
            // start from the same device identity.
            var plain = new PrinterPollResult(poll.Id.Value, 1, printer.IpAddress, printer.Community) { SysObjectId = snapshot.PrinterPollResult.SysObjectId };
            new PollPrinterQuery(new PrinterSnmpQuery.PrinterQueryFactory(new QueryStatistics()), new EventLog(), table, vendors, macs, channels).Update(plain);

            Assert.True(snapshot.IsSuccess);
            Assert.Equal(Describe(plain), Describe(snapshot.PrinterPollResult));
        }

        [Fact]
        public void A_v2c_snapshot_ends_at_the_end_of_the_mib_view()
        {
            var snapshot = new FullMibSnmpQuery(new IPEndPoint(IPAddress.Parse("127.0.0.3"), 161), "public", 2000, VersionCode.V2, 10000);

            Assert.Null(snapshot.Exception);
            // Counts the lines that are neither blank nor comments, one per object the walk is
            // expected to return.
            var lines = File.ReadLines(Path.Combine(StandIns.Stubs, "data", "printer-mono.txt")).Count(l => l.Length > 0 && !l.StartsWith("#"));
            // Equal counts mean the walk stopped at the end of the MIB view and did not fail; the
            // Exception check above covers the failure case.
            Assert.Equal(lines, snapshot.QueryList(new ObjectIdentifier("1.3.6.1")).Count);
        }

        /// <summary>
        /// Joins name, serial, manufacturer, color flag, technology and MAC with each supply, tray,
        /// cover and alert and its level, capacity, status or code, so two results compare as one
        /// string.
        /// </summary>
        private static string Describe(PrinterPollResult r)
        {
            return string.Join("|", r.Name, r.SerialNumber, r.Manufacturer, r.IsColor, r.Technology, r.MacAddress,
                string.Join(",", r.Supplies.Select(s => s.Description + "=" + s.Level + s.ColorantValue)),
                string.Join(",", r.InputTrays.Select(t => t.Description + "=" + t.CurrentCapacity)),
                string.Join(",", r.OutputTrays.Select(t => t.Description + "=" + t.RemainingCapacity)),
                string.Join(",", r.Covers.Select(c => c.Description + "=" + c.Status)),
                string.Join(",", r.Alerts.Select(a => a.Description + "=" + a.AlertCode)));
        }
    }
}
