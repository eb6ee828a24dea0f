/*
 * Checks that ConfigurationViewModel.BuildAgentSettings reproduces the saved settings when nothing
 * is edited, and differs from them after a single SMTP or email edit. Each case builds its own
 * view model from SavedSettings, so an edit in one case cannot carry into the next. The saved
 * settings handed back serve as the reference for each case.
 */
using System;
using Agent.ControlPanel.Services;
using Agent.ControlPanel.ViewModels;
using Agent.Data.Remote;
using Agent.SnmpService.FeatureFlagging;
using Agent.SnmpService.Manager;
using Agent.Tests.Data;
using Xunit;

namespace Agent.Tests.ControlPanel
{
    public class ConfigurationSaveTests
    {
        /// <summary>
        /// A settings store that reads a fresh copy of the same saved settings each time.
        /// </summary>
        private class SavedSettings : IEnvironmentSettingsStorage
        {
            public AgentSettings LoadSettings() => AgentSettingsTests.Settings();
            /// <summary>
            /// Every member but LoadSettings throws NotSupportedException.
            /// </summary>
            public void SaveSettings(AgentSettings settings) => throw new NotSupportedException();
            public Guid GetDataCollectorId() => throw new NotSupportedException();
            public void ResetDataCollectorId() => throw new NotSupportedException();
            public bool GetIsConfigured() => throw new NotSupportedException();
            public void SetIsConfigured(bool value) => throw new NotSupportedException();
        }

        /// <summary>
        /// The configuration over the saved settings; no location is known, as the settings say
        /// (IsConfigured is false).
        /// </summary>
        private static ConfigurationViewModel Configuration(out AgentSettings saved)
        {
            var environment = new EnvironmentSettings(new SavedSettings());
            // The saved settings are taken from the environment before the view model exists and
            // become the reference the built settings are compared with.
            saved = environment.Settings;
            // CurrentLocationInfo gets no control interface, and the feature profile has no
            // features.
            return ViewModel.Create<ConfigurationViewModel>(environment, new CurrentLocationInfo(null), null,
                new SimpleFeatureProfile(new Feature[0]));
        }

        [Fact]
        public void BuildAgentSettings_differs_from_the_saved_settings_when_only_the_smtp_or_email_fields_changed()
        {
            var unchanged = Configuration(out var saved);
            // With no edits the built settings must equal the saved ones; without this, the
            // NotEqual asserts below would prove nothing.
            Assert.Equal(saved, unchanged.BuildAgentSettings());

            var server = Configuration(out saved);
            server.Smtp.SmtpServer = "other.example";
            Assert.NotEqual(saved, server.BuildAgentSettings());
            // Editing the view model's SMTP server leaves the saved settings untouched, so the
            // view model works on its own copy.
            Assert.Equal("mail.example", saved.Connection.Smtp.SmtpServer);

            var receiver = Configuration(out saved);
            receiver.EmailReportsReceiver = "other@example";
            Assert.NotEqual(saved, receiver.BuildAgentSettings());

            var reports = Configuration(out saved);
            reports.EnableSmtpReports = false;
            Assert.NotEqual(saved, reports.BuildAgentSettings());
        }
    }
}
