/*
 * Checks that ServiceStatusViewModel, after a discovery starts and then ends with two devices
 * found, no longer reports discovering, shows 9:30 as the previous run and 10:30 as the next, and
 * keeps the device count of 2.
 */
using System;
using Agent.ControlPanel.ViewModels;
using Xunit;

namespace Agent.Tests.ControlPanel
{
    public class ServiceStatusTests
    {
        [Fact]
        public void A_discovery_run_shows_its_start_and_the_next_run()
        {
            var status = ViewModel.Create<ServiceStatusViewModel>();
            var startedAt = new DateTime(2026, 12, 14, 9, 30, 0);

            status.DiscoveryStarted(startedAt);
            status.DiscoveryEnded(startedAt.AddHours(1), 2);

            // The times are matched by substring, so the check holds under both 12- and 24-hour
            // formats.
            Assert.Equal(new[] { false, true, true }, new[] { status.IsDiscovering, status.PreviousDiscoveryAt.Contains("9:30"), status.NextDiscoveryAt.Contains("10:30") });
            Assert.Equal(2, status.DiscoveredDevices);
        }
    }
}
