/*
 * Runs update checks on a repeating AsyncTimer. Each CheckForUpdates call asks the factory for a
 * fresh updater and awaits its TryUpdate. Start and Stop look at the timer's IsRunning first, so a
 * repeated Start or Stop does nothing. A TimeoutException from stopping the timer is logged as a
 * warning instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using System.Reflection;
using log4net;
using log4net.Config;

using Agent.AutoUpdater;

namespace Agent.SnmpService.AutoUpdates
{
    public class AutoUpdateManager : IAutoUpdateManager
    {
        private readonly IAutoUpdaterFactory _autoUpdaterFactory;
        private readonly AsyncTimer _asyncTimer;

        public AutoUpdateManager(IAutoUpdaterFactory autoUpdaterFactory, TimeSpan intervalDuration)
        {
            _autoUpdaterFactory = autoUpdaterFactory;
            _asyncTimer = new AsyncTimer(CheckForUpdates, intervalDuration, TimeSpan.FromSeconds(30));
        }

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public bool IsRunning => _asyncTimer.IsRunning;

        /// <summary>
        /// A new updater is created for every check, so the checks share no updater object. Any
        /// exception from TryUpdate propagates to whoever awaits this task.
        /// </summary>
        public async Task CheckForUpdates()
        {
            var agentUpdater = _autoUpdaterFactory.CreateAutoUpdater();
            Log.Debug($"Checking for new updates {agentUpdater}");
            await agentUpdater.TryUpdate();
        }

        public void Start()
        {
            if (_asyncTimer.IsRunning)
                return;

            Log.Info($"Starting auto update manager [CheckInterval {_asyncTimer.Interval}]");
            _asyncTimer.Start();
            Log.Info("Auto update manager started");
        }

        public void Stop()
        {
            if (!_asyncTimer.IsRunning)
                return;

            Log.Info("Stopping auto update manager");

            // Swallowing the timeout lets Stop return normally, and the stopped message below is
            // still logged.
            try
            {
                _asyncTimer.Stop();
            }
            catch (TimeoutException e)
            {
                Log.Warn($"Got timeout while waiting for AutoUpdate manager top stop: {e}");
            }

            Log.Info("Auto update manager stopped");
        }
    }
}
