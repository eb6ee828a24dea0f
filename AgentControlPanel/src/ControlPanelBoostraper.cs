using System;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Agent.ControlPanel.Cultures;
using Agent.ControlPanel.Services;
using Agent.ControlPanel.ViewModels;
using Agent.ControlPanel.ViewModels.ConfigurationWizards;
using Agent.ControlPanel.Views;
using Agent.Data.Remote;
using Agent.SnmpService.FeatureFlagging;
using Agent.SnmpService.Manager;
using log4net;

namespace Agent.ControlPanel
{
    /// <summary>
    /// Builds the panel's view models over the agent and shows the main window; with the Setup
    /// feature the first-time setup runs first.
    /// </summary>
    public class ControlPanelBoostraper
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromSeconds(10);

        private readonly IEnvironmentSettings _environmentSettings;
        private readonly IFeatureProfile _featureProfile;
        private readonly IAgentControlInterface _agentControl;
        private readonly ServiceStatusViewModel _status;

        /// <summary>
        /// status is the view model that receives the service's callbacks, if there is one.
        /// </summary>
        public ControlPanelBoostraper(IEnvironmentSettings environmentSettings, IFeatureProfile featureProfile,
            IAgentControlInterface agentControl, ServiceStatusViewModel status = null)
        {
            _environmentSettings = environmentSettings;
            _featureProfile = featureProfile;
            _agentControl = agentControl;
            _status = status;
        }

        /// <summary>
        /// A failure is shown and ends the application, so the task never faults.
        /// </summary>
        public async Task Start(Application application)
        {
            try
            {
                // Reading the settings first tells at once when the agent service cannot be reached.
                var culture = CultureInfo.GetCultureInfo(_environmentSettings.Settings.UiCultureCode);
                Resources.Culture = culture;
                Branding.Branding.ChangeCulture(culture);

                var dispatcher = application.Dispatcher;
                var locationInfo = new CurrentLocationInfo(_agentControl);
                if (_featureProfile.HasFeature(Features.Setup) && !await RunSetup(dispatcher, locationInfo))
                {
                    application.Shutdown();
                    return;
                }

                var mainWindow = new MainWindow();
                var viewModel = new MainWindowViewModel(dispatcher, !_featureProfile.HasFeature(Features.CreateAccount),
                    _agentControl, _status ?? new ServiceStatusViewModel(dispatcher),
                    () => Configure(dispatcher, locationInfo, mainWindow));
                mainWindow.DataContext = viewModel;
                mainWindow.Closed += (sender, args) => application.Shutdown();
                application.MainWindow = mainWindow;
                mainWindow.Show();

                new DispatcherTimer(RefreshInterval, DispatcherPriority.Background, async (sender, args) => await viewModel.Refresh(), dispatcher);
                // Lets a standalone agent finish its start (it opens its database after the panel)
                // before the first read.
                await Task.Yield();
                await viewModel.Refresh();
            }
            catch (Exception e)
            {
                Log.Error("The control panel cannot start", e);
                new ErrorMessageBox(e.Message, Resources.Error).ShowDialog();
                application.Shutdown(1);
            }
        }

        private async Task<bool> RunSetup(Dispatcher dispatcher, CurrentLocationInfo locationInfo)
        {
            var setup = new FirstTimeSetupViewModel(dispatcher, locationInfo, _agentControl, _featureProfile);
            var window = new SetupWindow(setup);
            window.Show();
            var result = await setup.PerformAgentConfiguration(_environmentSettings);
            if (window.IsVisible)
            {
                window.Close();
            }

            return result == FirstTimeSetupResult.Success;
        }

        /// <summary>
        /// Opens the configuration over the agent's current settings and their location.
        /// </summary>
        private async Task Configure(Dispatcher dispatcher, CurrentLocationInfo locationInfo, Window owner)
        {
            _environmentSettings.Invalidate();
            await locationInfo.Refresh(_environmentSettings.Settings.Connection);
            var viewModel = new ConfigurationViewModel(dispatcher, _environmentSettings, locationInfo, _agentControl, _featureProfile);
            new ConfigurationWindow(viewModel) { Owner = owner }.ShowDialog();
        }
    }
}
