/*
 * Exercises the SQLite stores for discoveries and polls on a private database file. Printers saved
 * under one discovery are listed, looked up by address, and hidden when they fall outside an IP
 * pool. A poll result saved with an event is then found by address and MAC. GetLastPollBefore
 * returns its poll only once the poll is complete, and stops returning it after MarkAsSent.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Agent.Data.CollectedData;
using Agent.SnmpService.Manager;
using Xunit;

namespace Agent.Tests.Agent
{
    public class StorageTests
    {
        [Fact]
        public void Discovered_printers_and_poll_results_are_kept_hidden_and_reported_once()
        {
            var database = new SQLiteDatabase(Path.Combine(Path.GetTempPath(), "agent-storage-" + Guid.NewGuid()));
            database.Open();
            var discoveries = new SQLiteDiscoveriesStorage(database);
            var polls = new SQLitePollingStorage(database);

            var discovery = new DefaultDiscoveryFactory(database).Create();
            var near = new DiscoveredPrinter(IPAddress.Parse("10.0.0.5"), "public") { MacAddressData = new byte[] { 0, 1, 2, 3, 4, 5 }, SysObjectId = "1.3.6.1.4.1.11.2", DiscoveryTime = DateTime.Now };
            var far = new DiscoveredPrinter(IPAddress.Parse("10.0.9.5"), "public") { DiscoveryTime = DateTime.Now };
            discoveries.Save(near, discovery);
            discoveries.Save(far, discovery);
            discovery.Complete();
            Assert.Equal(new[] { "10.0.0.5", "10.0.9.5" }, discoveries.GetVisibleDiscoveries().Select(p => p.IpAddress.ToString()));
            Assert.Equal(near.MacAddressData, discoveries.GetPrinter(near.IpAddress).MacAddressData);

            // The pool spans only the near printer's subnet, so the far printer is hidden and just
            // the near one stays visible.
            discoveries.HideOutOfRangePrinters(new DiscoveryIpPool(new[] { new IpPool(IPAddress.Parse("10.0.0.1"), IPAddress.Parse("10.0.0.254")) }));
            Assert.Equal(new[] { near.Id }, discoveries.GetVisibleDiscoveries().Select(p => p.Id));

            // This time is taken before the poll is created, so GetLastPollBefore(before) below
            // must find nothing.
            var before = DateTime.Now;
            var poll = new DefaultPollFactory(database).CreatePoll();
            var result = new PrinterPollResult(poll.Id.Value, near.Id.Value, near.IpAddress, near.Community) { SerialNumber = "SN-1", PrintTotal = 1234, MacAddress = near.MacAddress };
            polls.Save(poll, result, new[] { new MeterEvent { Type = "Poll", Status = MeterStatus.Error, Name = "PrintTotal", Details = "timeout" } });
            // An incomplete poll is not returned, even though its result is already saved.
            Assert.Null(polls.GetLastPollBefore(DateTime.Now));
            poll.Complete();

            // The result is looked up by both the IP address and the MAC bytes of the discovered
            // printer.
            var stored = polls.GetLastPolled(near.IpAddress, near.MacAddressData);
            Assert.Equal(("SN-1", 1234L), (stored.SerialNumber, stored.PrintTotal.Value));
            // Events saved with the result are read back by the result's id.
            Assert.Equal("timeout", polls.GetEvents(stored.Id.Value).Single().Details);
            Assert.Null(polls.GetLastPollBefore(before));
            var unsent = polls.GetLastPollBefore(DateTime.Now);
            Assert.Equal(poll.Id, unsent.Id);
            Assert.Equal(result.Id, polls.GetResults(unsent).Single().Id);

            // Once marked as sent, the poll no longer counts as the last unsent poll.
            polls.MarkAsSent(unsent);
            Assert.Null(polls.GetLastPollBefore(DateTime.Now));
            database.Close();
        }
    }
}
