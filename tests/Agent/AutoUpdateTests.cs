/*
 * Checks the agent's auto-update end to end. Two tests use a local HTTP server to offer an update
 * and serve a shell setup script, then check that the updater downloads and starts it only when
 * the offered SHA-256 checksum matches; the test with an upper-case checksum expects it to be
 * accepted. A third test reads the application's private auto-update manager by reflection and
 * checks that it stops and restarts as EnableAutoUpdate changes, and stops with the application.
 * The static constructor selects standalone settings first, so downloads land under
 * SystemSettings.DataDirectory.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Agent.AutoUpdater;
using Agent.Data.Remote;
using Agent.SnmpService;
using Agent.SnmpService.AutoUpdates;
using Xunit;
using Updater = global::Agent.AutoUpdater.AutoUpdater;

namespace Agent.Tests.Agent
{
    public class AutoUpdateTests
    {
        static AutoUpdateTests()
        {
            // Standalone keeps the data (and the downloaded update) beside the tests.
            SystemSettings.SetSettings(true, null);
        }

        /// <summary>
        /// Serves an update of a setup script that writes a marker file, with the given checksum, and
        /// runs one update check through the real API, updater and installer.
        /// </summary>
        private static (bool updated, string marker) TryUpdate(Func<string, string> checksumOf)
        {
            // A new Guid in the marker path means a marker left by an earlier run cannot make a
            // failed install look like a success.
            var marker = Path.Combine(Path.GetTempPath(), "agent-update-ran-" + Guid.NewGuid());
            // The script writes its arguments into the marker, so a test can check both that the
            // installer ran and which arguments it got.
            var script = $"#!/bin/sh\necho \"$*\" > \"{marker}\"\n";
            var name = "setup-" + Guid.NewGuid().ToString("N") + ".sh";
            using (var server = new LocalHttpServer((request, _) =>
                request.Url.AbsolutePath == "/updates/CheckForUpdate"
                    ? (200, "application/json", $"{{\"AvailableVersion\":\"99.0.0.0\",\"AppFileURL\":\"http://127.0.0.1:{request.Url.Port}/updates/files/{name}\",\"Checksum\":\"{checksumOf(script)}\"}}")
                    : request.Url.AbsolutePath == "/updates/files/" + name ? (200, "application/octet-stream", script) : (404, null, null)))
            {
                var updater = new Updater(new HttpAutoUpdateApi(new AutoUpdateUrls(server.BaseUrl + "updates/")), Guid.NewGuid());
                var updated = updater.TryUpdate().Result;
                // The marker is written by the started script, so it may appear after TryUpdate
                // returns; when no update happened the condition is true at once and nothing is
                // waited for.
                DiscoveryTests.WaitFor(() => !updated || File.Exists(marker), 10);
                // The download is kept in DataDirectory under the file name from AppFileURL
                // exactly when the updater reports an update.
                Assert.Equal(updated, File.Exists(Path.Combine(SystemSettings.DataDirectory, name)));
                return (updated, marker);
            }
        }

        /// <summary>
        /// Gives lower-case hex, two characters per byte, so 64 characters for SHA-256.
        /// </summary>
        private static string Sha256(string text) =>
            string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));

        [Fact]
        public void An_offered_update_with_a_bad_checksum_is_not_installed()
        {
            // The hash is taken over different text, so it can never match the served script.
            var (updated, marker) = TryUpdate(script => Sha256(script + "tampered"));

            Assert.False(updated);
            Assert.False(File.Exists(marker));
        }

        [Fact]
        public void An_offered_update_with_its_checksum_is_downloaded_and_its_installer_started()
        {
            var (updated, marker) = TryUpdate(script => Sha256(script).ToUpperInvariant());

            Assert.True(updated);
            Assert.Equal("/qn", File.ReadAllText(marker).Trim());
            File.Delete(marker);
        }

        [Fact]
        public void Turning_EnableAutoUpdate_off_stops_the_auto_update_manager()
        {
            var application = StartTests.Build(out var control);
            // The manager is read from the private field by name, so renaming _autoUpdateManager
            // breaks this test at run time.
            var manager = (IAutoUpdateManager)typeof(AgentApplication)
                .GetField("_autoUpdateManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(application);
            application.Start();
            try
            {
                Assert.IsType<AutoUpdateManager>(manager);
                Assert.True(manager.IsRunning);

                // This relies on Default returning a new object each time, so that clearing
                // EnableAutoUpdate here leaves the later Default call free to switch it back on.
                var off = AgentSettings.Default;
                off.EnableAutoUpdate = false;
                control.TryChangeSettings(off);
                Assert.False(manager.IsRunning);

                control.TryChangeSettings(AgentSettings.Default);
                Assert.True(manager.IsRunning);
            }
            finally
            {
                application.Stop();
            }
            // After Stop the manager is no longer running, even though the last settings enabled
            // auto-update.
            Assert.False(manager.IsRunning);
        }
    }
}
