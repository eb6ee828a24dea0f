/*
 * Runs the agent's lifecycle. Start prepares the process and the data directory, starts the
 * control panel, opens the database and applies the location configuration. Stop shuts the same
 * parts down. A settings change reapplies the default web proxy, starts or stops the auto-updater
 * to match EnableAutoUpdate, and starts the profiler. A location change first cleans the database,
 * then does the same work before passing the new location to the config manager. The constructor
 * subscribes both handlers, so they can fire at any time after construction, even before Start.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Agent.AutoUpdater;
using Agent.Data.CollectedData;
using Agent.SnmpService.AutoUpdates;
using Agent.SnmpService.Manager;
using Agent.SnmpService.Manager.Profiler;
using log4net;

namespace Agent.SnmpService
{
    public class AgentApplication : IApplication
    {
        private readonly IEnvironmentSettings _environmentSettings;
        private readonly IConfigManager _configManager;
        private readonly IDatabase _database;
        private readonly IAgentControlPanel _agentControlPanel;
        private readonly IAutoUpdateManager _autoUpdateManager;
        private readonly IProfiler _profiler;

        /// <summary>
        /// There is one logger per type, shared by all instances; the virtual Log property lets a
        /// subclass log under another logger.
        /// </summary>
        private static readonly ILog TypeLog = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected virtual ILog Log
        {
            get { return TypeLog; }
        }

        public AgentApplication(
            IEnvironmentSettings environmentSettings,
            IConfigManager configManager,
            IDatabase database,
            IAgentControlPanel agentControlPanel,
            IAutoUpdateManager autoUpdateManager,
            IProfiler profiler
        )
        {
            _environmentSettings = environmentSettings;
            _configManager = configManager;
            _database = database;
            _agentControlPanel = agentControlPanel;
            _autoUpdateManager = autoUpdateManager;
            _profiler = profiler;

            _environmentSettings.SettingsChanged += EnvironmentSettingsOnSettingsChanged;
            _environmentSettings.LocationChanged += EnvironmentSettingsOnLocationChanged;
        }

        private async Task EnvironmentSettingsOnLocationChanged()
        {
            // Cleanup runs before the new location is applied, so the config manager gets the new
            // location only after the database was cleaned.
            _database.Cleanup();
            await InitializeLocationConfiguration();
        }

        private async Task InitializeLocationConfiguration()
        {
            // The location is read before the settings are reapplied; a null location is passed to
            // the config manager as Guid.Empty.
            var locationId = _environmentSettings.Settings.Connection.LocationId;
            await EnvironmentSettingsOnSettingsChanged();
            _configManager.SetLocation(locationId ?? Guid.Empty);
        }

        private Task EnvironmentSettingsOnSettingsChanged()
        {
            // Replacing the process-wide default proxy makes later WebRequests use the proxy from
            // the current settings.
            WebRequest.DefaultWebProxy = _environmentSettings.Settings.Connection.Proxy.CreateDefaultProxySettings();

            // Both checks compare against IsRunning, so enabled while running, or disabled while
            // stopped, changes nothing.
            var enabled = _environmentSettings.Settings.EnableAutoUpdate;
            if (enabled && !_autoUpdateManager.IsRunning)
            {
                _autoUpdateManager.Start();
            }
            if (!enabled && _autoUpdateManager.IsRunning)
            {
                _autoUpdateManager.Stop();
            }

            // This runs on every settings change, not only the first one.
            _profiler.Start();

            // All work above is synchronous, so the handler returns an already completed task.
            return TaskEx.FromResult(true);
        }

        public virtual void Start()
        {
            // This stops HttpWebRequest from sending an Expect: 100-continue header and waiting
            // for the server's interim reply before posting a body.
            ServicePointManager.Expect100Continue = false;
            TaskScheduler.UnobservedTaskException += (sender, eventArgs) =>
            {
                Log.Warn(eventArgs.Exception);
                eventArgs.SetObserved(); //Supress default .net action to crash process when awaiting process without await keyword
            };

            if (!Directory.Exists(SystemSettings.DataDirectory))
            {
                Directory.CreateDirectory(SystemSettings.DataDirectory);
            }

            Log.Info("Starting...");
            Log.Info(string.Format("Version {0}", Assembly.GetExecutingAssembly().GetName().Version));

            // The control panel and the database are started before the location configuration is
            // applied.
            _agentControlPanel.Start();
            _database.Open();

            // The returned task is not awaited, so Start can return while the configuration is
            // still running; a fault in it reaches the UnobservedTaskException handler above.
            InitializeLocationConfiguration();
        }

        public virtual void Stop()
        {
            Log.Info("Stopping...");

            // The auto-updater is stopped first, then the control panel, config manager, database
            // and profiler.
            _autoUpdateManager.Stop();
            _agentControlPanel.Stop();
            _configManager.Dispose();
            _database.Close();
            _profiler.Dispose();

            Log.Info("Stopped");
        }
    }
}
