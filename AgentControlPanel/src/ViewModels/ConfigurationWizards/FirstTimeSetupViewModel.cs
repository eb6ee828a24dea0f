using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Agent.ControlPanel.Cultures;
using Agent.ControlPanel.Infrastructure;
using Agent.ControlPanel.Services;
using Agent.Data.Remote;
using Agent.SnmpService.FeatureFlagging;
using Agent.SnmpService.Manager;

namespace Agent.ControlPanel.ViewModels.ConfigurationWizards
{
    /// <summary>
    /// The first-time setup: the welcome screen, then the configuration. Saving the configuration
    /// finishes it and marks the agent as configured.
    /// </summary>
    public class FirstTimeSetupViewModel : WizardViewModelBase, ICanPerformAgentConfiguration
    {
        private readonly CurrentLocationInfo _locationInfo;
        private readonly IReportingWrapper _reporting;
        private readonly IFeatureProfile _featureProfile;
        private readonly TaskCompletionSource<WizardStepResult> _cancelled = new TaskCompletionSource<WizardStepResult>();
        private TaskCompletionSource<WizardStepResult> _configurationStep;

        public FirstTimeSetupViewModel(Dispatcher dispatcher, CurrentLocationInfo locationInfo, IReportingWrapper reporting, IFeatureProfile featureProfile)
            : base(dispatcher)
        {
            _locationInfo = locationInfo;
            _reporting = reporting;
            _featureProfile = featureProfile;
            Back = new DelegateCommand(() => _configurationStep.TrySetResult(WizardStepResult.Back));
            Cancel = new DelegateCommand(CancelSetup);
        }

        public string Title
        {
            get { return Resources.ConfigureService; }
        }

        /// <summary>
        /// Back from the configuration to the welcome screen.
        /// </summary>
        public ICommand Back { get; private set; }

        public ICommand Cancel { get; private set; }

        public async Task<FirstTimeSetupResult> PerformAgentConfiguration(IEnvironmentSettings environmentSettings)
        {
            Wizard.AdvanceTo(new WelcomeScreenViewModel(), welcome => UnlessCancelled(welcome.ShowWelcomeScreen()));

            await _locationInfo.Refresh(environmentSettings.Settings.Connection);
            var configuration = new ConfigurationViewModel(Dispatcher, environmentSettings, _locationInfo, _reporting, _featureProfile);
            // A location id given to the installer (the LocationId feature) replaces the stored one.
            configuration.ReloadAutoLocationId();
            configuration.RequestClose += (sender, args) => _configurationStep.TrySetResult(WizardStepResult.Next);
            Wizard.AdvanceTo(configuration, step =>
            {
                _configurationStep = new TaskCompletionSource<WizardStepResult>();
                return UnlessCancelled(_configurationStep.Task);
            });

            if (await Wizard.RunWizard() != WizardStepResult.Next)
            {
                return FirstTimeSetupResult.Cancelled;
            }

            environmentSettings.MarkAsConfigured();
            return FirstTimeSetupResult.Success;
        }

        /// <summary>
        /// Ends the setup as cancelled, whichever step shows; after the end it does nothing.
        /// </summary>
        public void CancelSetup()
        {
            _cancelled.TrySetResult(WizardStepResult.Cancel);
        }

        private Task<WizardStepResult> UnlessCancelled(Task<WizardStepResult> step)
        {
            return Task.WhenAny(step, _cancelled.Task).Unwrap();
        }
    }
}
