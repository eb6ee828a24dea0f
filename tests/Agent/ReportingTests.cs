/*
 * Covers how stored polls become reports and when reports are due. The first test stores two
 * printer results in a completed poll in a private SQLite file. It builds a report from the last
 * poll through ReportManager and ViewerReportBuilder. The second test traces
 * PeriodicScheduleTimeCalculator and ReportingSchedule across active weekdays, hours and retries.
 * The third starts a full agent whose reports go by SMTP to a port with no server, and checks that
 * the failure leaves the poll unsent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using Agent.AutoUpdater;
using Agent.Data.CollectedData;
using Agent.Data.Remote;
using Agent.SnmpService;
using Agent.SnmpService.Manager;
using Agent.SnmpService.Manager.Profiler;
using Server.Data;
using Xunit;

namespace Agent.Tests.Agent
{
    public class ReportingTests
    {
        [Fact]
        public void A_report_built_from_a_stored_poll_holds_the_printers_and_their_counters()
        {
            // A new Guid in the file name gives each run its own database, so earlier runs leave
            // no polls behind.
            var database = new SQLiteDatabase(Path.Combine(Path.GetTempPath(), "agent-reporting-" + Guid.NewGuid()));
            database.Open();
            var polls = new SQLitePollingStorage(database);
            var poll = new DefaultPollFactory(database).CreatePoll();
            polls.Save(poll, new PrinterPollResult(poll.Id.Value, 1, IPAddress.Parse("10.0.0.5"), "public")
            {
                MacAddress = new PhysicalAddress(new byte[] { 0, 0x1B, 0x2C, 3, 4, 5 }), SysObjectId = "1.3.6.1.4.1.11.2.3.9.1",
                Model = "LaserJet M506", SerialNumber = "SN-1", PrintTotal = 1234, CopyTotal = 56
            }, null);
            // This result sets only a serial number and BwTotal, so its report entry has no MAC
            // address and a single counter.
            polls.Save(poll, new PrinterPollResult(poll.Id.Value, 2, IPAddress.Parse("10.0.0.6"), "public") { SerialNumber = "SN-2", BwTotal = 7 }, null);
            // GetLastPollBefore finds only completed polls, as StorageTests shows, so Complete
            // must come before the report is built.
            poll.Complete();
            var location = Guid.NewGuid();

            var report = new ReportManager(new ViewerReportBuilder(polls), new Profiler())
                .GenerateDtoReportUntil(location, polls.GetLastPollBefore(DateTime.Now));
            // The report is already built, so the database can close before the asserts.
            database.Close();

            Assert.Equal(location, report.LocationId);
            var first = report.Printers[0];
            // The MAC address comes out as dash-separated hex pairs: the bytes 00 1B 2C 03 04 05
            // give the string asserted here.
            Assert.Equal(("10.0.0.5", "00-1B-2C-03-04-05", "1.3.6.1.4.1.11.2.3.9.1", "LaserJet M506", "SN-1"),
                (first.IpAddress, first.MacAddress, first.SysObjectId, first.Model, first.SerialNumber));
            // Counters hold only the meters that were set; the result's other meters are left out
            // of the dictionary.
            Assert.Equal(new Dictionary<string, long> { ["PrintTotal"] = 1234, ["CopyTotal"] = 56 }, first.Counters);
            Assert.Equal(("10.0.0.6", (string)null, "SN-2"), (report.Printers[1].IpAddress, report.Printers[1].MacAddress, report.Printers[1].SerialNumber));
            Assert.Equal(new Dictionary<string, long> { ["BwTotal"] = 7 }, report.Printers[1].Counters);
            Assert.Equal(2, report.Printers.Count);
        }

        [Fact]
        public void The_schedule_gives_the_next_time_inside_the_active_weekdays_and_hours()
        {
            // Working days 08:00-18:00; dates far ahead, so "now" does not interfere.
            var friday = new DateTime(2100, 1, 1);
            // The asserts below treat the fixed day as a Friday and skip the two days after it,
            // which makes index 0 Monday.
            var weekdays = new[] { true, true, true, true, true, false, false };
            // ActiveFrom and ActiveTo are built on today's date, yet the asserts on far later days
            // show that only their time of day counts.
            var hourly = new ReportingSettings { EnabledOnWeekdays = weekdays, Frequency = TimeSpan.FromHours(1), ActiveFrom = DateTime.Today.AddHours(8), ActiveTo = DateTime.Today.AddHours(18) };
            var calculator = new PeriodicScheduleTimeCalculator();

            // Inside the window the next run is one period after the last: 10:15 plus an hour
            // gives 11:15.
            Assert.Equal(friday.AddHours(11.25), calculator.GetNextTime(hourly, friday.AddHours(10.25)));
            // 17:30 plus an hour passes the 18:00 end, and Saturday and Sunday are off, so the run
            // moves three days ahead to Monday at 08:00.
            Assert.Equal(friday.AddDays(3).AddHours(8), calculator.GetNextTime(hourly, friday.AddHours(17.5)));
            // A previous run at 06:00 on Thursday comes before the window opens, so the next run
            // is the window start that day, 08:00, not 07:00.
            Assert.Equal(friday.AddDays(-1).AddHours(8), calculator.GetNextTime(hourly, friday.AddDays(-1).AddHours(6)));
            // With no weekday enabled there is no next time, and the result is null.
            Assert.Null(calculator.GetNextTime(new ReportingSettings { EnabledOnWeekdays = new bool[7], Frequency = TimeSpan.FromHours(1) }, friday));

            // With no previous run inside an all-day window, the next run is now.
            var allDay = new ReportingSettings { Frequency = TimeSpan.FromHours(1), ActiveFrom = DateTime.Today, ActiveTo = DateTime.Today.AddDays(1).AddTicks(-1) };
            var before = DateTime.Now;
            var next = calculator.GetNextTime(allDay, null);
            Assert.InRange(next.Value, before, DateTime.Now);

            // A failure newer than the last success is retried within two hours; otherwise the period counts.
            var schedule = new ReportingSchedule(new ReportingSettings { EnabledOnWeekdays = weekdays, Frequency = TimeSpan.FromHours(8), ActiveFrom = hourly.ActiveFrom, ActiveTo = hourly.ActiveTo }, calculator);
            // The failure at 10:00 is newer than the success at 9:00, so the retry comes two hours
            // later at 12:00, sooner than 9:00 plus eight hours.
            Assert.Equal(friday.AddHours(12), schedule.GetNext(friday.AddHours(9), friday.AddHours(10)));
            // Here the success at 10:00 is newer, so the period counts: 10:00 plus eight hours is
            // 18:00, which the window still accepts at its end.
            Assert.Equal(friday.AddHours(18), schedule.GetNext(friday.AddHours(10), friday.AddHours(9)));
            // 11:00 plus eight hours is 19:00, past the window, so the run moves to Monday at
            // 08:00.
            Assert.Equal(friday.AddDays(3).AddHours(8), schedule.GetNext(friday.AddHours(11), null));
            before = DateTime.Now;
            // With neither a success nor a failure the test expects the current time, whatever the
            // day and hour.
            Assert.InRange(schedule.GetNext(null, null), before, DateTime.Now);
        }

        [Fact]
        public void A_failed_upload_leaves_the_poll_unsent_and_the_status_failed()
        {
            // Reports go by SMTP to a closed port on 127.0.0.1 (the config service endpoint of the
            // tests may be served by the stand-in server of other tests).
            var closedPort = LocalHttpServer.FreePort();
            // Build deletes the configuration file left by other tests before it builds the agent.
            var application = StartTests.Build(out var control);
            var settings = AgentSettings.Default;
            settings.Connection.UseSSL = false;
            settings.Connection.LocationId = Guid.NewGuid();
            settings.Connection.EnableSmtpReports = true;
            settings.Connection.Smtp = new AgentSmtpSettings { SmtpServer = "127.0.0.1", SmtpPort = closedPort, DefaultSender = "agent@example.test" };
            settings.Connection.EmailReportsReceiver = "reports@example.test";
            settings.EnableAutoUpdate = false;
            application.Start();
            control.TryChangeSettings(settings);
            // This opens the same data directory the agent was built on, so the report sending
            // sees the poll saved below.
            var database = new SQLiteDatabase(SystemSettings.DataDirectory);
            database.Open();
            try
            {
                var polls = new SQLitePollingStorage(database);
                var poll = new DefaultPollFactory(database).CreatePoll();
                polls.Save(poll, new PrinterPollResult(poll.Id.Value, 1, IPAddress.Parse("10.0.0.5"), "public") { PrintTotal = 1 }, null);
                poll.Complete();
                // The completed poll makes HasUnsentReports true before any sending.
                Assert.True(control.HasUnsentReports());

                // The asserts run right after this call, so the test relies on the sending having
                // ended by the time it returns.
                control.TriggerReportSending(true);

                var status = control.GetReportingStatus();
                Assert.False(status.PreviousReportSuccess);
                Assert.Equal("Error sending report", status.PreviousReportStatus);
                Assert.False(status.IsBusy);
                Assert.True(control.HasUnsentReports());
                // The poll is still the last unsent one, so the failed send did not mark it as
                // sent.
                Assert.Equal(poll.Id, polls.GetLastPollBefore(DateTime.Now).Id);
            }
            finally
            {
                database.Close();
                application.Stop();
            }
        }
    }
}
