using System;
using System.IO;
using Agent.AutoUpdater;
using Agent.Data.Remote;
using Agent.SnmpService;
using Agent.SnmpService.FeatureFlagging;
using Agent.SnmpService.Manager;
using Xunit;

namespace Agent.Tests.Agent
{
    [Collection("stand-ins")]
    public class StartTests
    {
        static StartTests()
        {
            // Standalone keeps the data beside the tests.
            SystemSettings.SetSettings(true, null);
        }

        public static AgentApplication Build(out IAgentControlInterface control)
        {
            if (File.Exists(SystemSettings.ConfigurationFilePath)) File.Delete(SystemSettings.ConfigurationFilePath);
            IAgentControlInterface controlInterface = null;
            var application = new Bootstrapper(new CompositeFeatureProfile(new IFeatureProfile[0]))
                .BuildApplication(SystemSettings.DataDirectory, (settings, @interface) =>
                {
                    controlInterface = @interface;
                    return new InProcessControlPanel();
                });
            control = controlInterface;
            return application;
        }

        /// <summary>
        /// The tests call the control service in process, as the standalone panel does. The
        /// service's pipe panel is left out: Mono's pipe listener keeps a native thread that makes
        /// the test domain's unload crash (the agent's own start opens it, see README).
        /// </summary>
        private class InProcessControlPanel : IAgentControlPanel
        {
            public void Start()
            {
            }

            public void Stop()
            {
            }
        }

        [Fact]
        public void The_built_application_starts_with_its_database_and_stops()
        {
            // Other tests and earlier runs leave a database there.
            var database = Path.Combine(SystemSettings.DataDirectory, "Agent.db");
            if (File.Exists(database)) File.Delete(database);
            var application = Build(out _);

            application.Start();
            application.Stop();

            Assert.True(File.Exists(database));
        }

        [Fact]
        public void Stopping_ends_a_running_discovery_before_the_database_closes()
        {
            var application = DiscoveryTests.StartAtSampleLocation(out var control);
            DiscoveryTests.WaitFor(() => control.GetDiscoveryStatus().IsRunning);

            application.Stop();

            Assert.False(control.GetDiscoveryStatus().IsRunning);
        }

        [Fact]
        public void Settings_changed_through_the_control_service_are_read_back_from_the_file()
        {
            var application = Build(out var control);
            var settings = AgentSettings.Default;
            settings.Connection.UseSSL = false;
            settings.Connection.Proxy = new AgentProxySettings().HttpProxy(new Uri("http://proxy.test:3128/")).WithAuthentication("user", "secret", "domain");
            settings.Connection.Smtp.SmtpServer = "smtp.test";
            settings.EnableAutoUpdate = false;

            control.TryChangeSettings(settings);

            var reread = new EnvironmentSettings(new KeyValueEnvironmentSettingsStorage(new NiniKeyValueConfiguration(SystemSettings.ConfigurationFilePath)));
            Assert.Equal(settings, reread.Settings);
            Assert.NotEqual(AgentSettings.Default, reread.Settings);

            // A bare file name keeps the settings in the current folder.
            var bare = new EnvironmentSettings(new KeyValueEnvironmentSettingsStorage(new NiniKeyValueConfiguration("agent-" + Guid.NewGuid() + ".config")));
            Assert.Equal(AgentSettings.Default, bare.Settings);
        }
    }
}
