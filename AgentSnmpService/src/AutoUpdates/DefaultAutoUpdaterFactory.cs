/*
 * Builds an AutoUpdater from the environment settings. The auto-update API endpoint is adjusted
 * for SSL, wrapped in AutoUpdateUrls and HttpAutoUpdateApi, and paired with the connection's
 * location id, which may be null. Settings are read on each CreateAutoUpdater call.
 */
using System;
using Agent.AutoUpdater;
using Agent.SnmpService.Manager;

namespace Agent.SnmpService.AutoUpdates
{
    public class DefaultAutoUpdaterFactory : IAutoUpdaterFactory
    {
        private readonly IEnvironmentSettings _settings;

        public DefaultAutoUpdaterFactory(IEnvironmentSettings settings)
        {
            _settings = settings;
        }

        public AutoUpdater.AutoUpdater CreateAutoUpdater()
        {
            var locationId = _settings.Settings?.Connection?.LocationId;

            // SSL defaults to on when settings or connection are missing; only an explicit UseSSL
            // of false turns it off.
            var useSSL = _settings.Settings?.Connection == null
                         ||
                         _settings.Settings.Connection.UseSSL;
            var updaterApi = new HttpAutoUpdateApi(
                new AutoUpdateUrls(
                    SystemSettings
                        .GetUrlWithCorrectSSLSetting(
                            new Uri(SystemSettings.AutoUpdateApiEndpoint),
                            useSSL).ToString()
                )
            );

            return new AutoUpdater.AutoUpdater(updaterApi, locationId);
        }
    }
}
