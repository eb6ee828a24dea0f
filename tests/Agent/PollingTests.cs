/*
 * Checks the agent's polling in two ways. End to end, a started agent at the sample location polls
 * a printer, and the test reads the stored result and events back through the control interface.
 * In isolation, tasks from PollQueryFactory update a hand-built PrinterPollResult. This shows how
 * ForceValue and ModifyValue change a meter and what a task does with a meter name it does not
 * know.
 */
using System.Linq;
using System.Net;
using Agent.Data.CollectedData;
using Agent.SnmpService.Manager.Polling;
using Agent.SnmpService.Manager.Polling.Queries;
using Server.Data.PollTasks;
using Xunit;

namespace Agent.Tests.Agent
{
    [Collection("stand-ins")]
    public class PollingTests
    {
        [Fact]
        public void The_started_agent_polls_counters_supplies_trays_covers_and_alerts()
        {
            var application = DiscoveryTests.StartAtSampleLocation(out var control);
            try
            {
                // The test waits until the polling status reports a previous run, so the lookups
                // below read a finished poll.
                DiscoveryTests.WaitFor(() => control.GetPollingStatus().PreviousRunAt != null, 60);
                var printer = control.GetDiscoveredDevices().Single(p => p.IpAddress.ToString() == "127.0.0.2");
                var result = control.GetPolledDevice(printer.IpAddress, printer.MacAddressData);

                Assert.Equal(("CNB1M4K2X7", "HP Color LaserJet MFP M479fdw", "HP", true), (result.SerialNumber, result.Name, result.Manufacturer, result.IsColor));
                Assert.Equal(new[] { "black", "cyan", "magenta", "yellow" }, result.Supplies.Where(s => s.ColorantValue != null).Select(s => s.ColorantValue));
                // Only the first four supplies have their levels checked; any further supplies are
                // not pinned down.
                Assert.Equal(new[] { 64, 9, 47, 81 }, result.Supplies.Take(4).Select(s => s.Level));
                Assert.Equal(new[] { "Multipurpose tray", "250-sheet cassette", "550-sheet feeder" }, result.InputTrays.Select(t => t.Description));
                Assert.Equal(new[] { "Face-down output bin", "Face-up rear slot" }, result.OutputTrays.Select(t => t.Description));
                Assert.Equal(new[] { "Front Door", "Rear Door" }, result.Covers.Select(c => c.Description));
                Assert.Equal(2, result.Alerts.Count);
                // The server's poll tasks: a read, a sum of two reads, a forced and a doubled value.
                Assert.Equal((73266L, 11580L, 0L), (result.PrintTotal.Value, result.CopyTotal.Value, result.FaxTotal.Value));
                // 36633 is half of the asserted print total of 73266, so the event holds the value
                // as read, before the doubling task changed it.
                Assert.Contains(control.GetEventsFor(result.Id.Value), e => e.Name == "PrintTotal" && e.Details == "Value is 36633");
            }
            finally
            {
                application.Stop();
            }
        }

        [Fact]
        public void Force_and_modify_tasks_set_their_meter_as_defined()
        {
            var events = new EventLog();
            var result = new PrinterPollResult(1, 1, IPAddress.Parse("10.0.0.1"), "public") { PrintTotal = 100, FaxBw = 7 };

            // ForcedValue is a string: "0" takes FaxBw from 7 to 0, and IncludeInTotals turns on
            // FaxBwIncludedInTotals.
            PollQueryFactory.CreateTaskFor(null, events, new PollTaskDefinition { Type = PollTaskType.ForceValue, Meter = "FaxBw", ForcedValue = "0", IncludeInTotals = true }).Update(result);
            // ModifyValue with Argument 3 takes PrintTotal from 100 to 300, as asserted below.
            PollQueryFactory.CreateTaskFor(null, events, new PollTaskDefinition { Type = PollTaskType.ModifyValue, Meter = "PrintTotal", Argument = 3 }).Update(result);
            // An unknown meter name does not throw. Update returns false and logs an Error event,
            // which is the third entry checked below.
            var unknown = PollQueryFactory.CreateTaskFor(null, events, new PollTaskDefinition { Type = PollTaskType.ForceValue, Meter = "Nothing", ForcedValue = "1" }).Update(result);

            Assert.Equal((0L, true, 300L, false), (result.FaxBw.Value, result.FaxBwIncludedInTotals, result.PrintTotal.Value, unknown));
            // User events come back in the order the tasks ran: two successes, then the error for
            // the unknown meter.
            Assert.Equal(new[] { MeterStatus.Success, MeterStatus.Success, MeterStatus.Error }, events.GetUserEvents().Select(e => e.Status).ToArray());
        }
    }
}
