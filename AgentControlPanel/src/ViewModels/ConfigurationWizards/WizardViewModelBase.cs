/*
 * Base view model that mirrors the wizard's current step into the bindable ActiveStep property,
 * updating it whenever the wizard raises CurrentStepChanged.
 */
#region

using System.Windows.Threading;

#endregion

namespace Agent.ControlPanel.ViewModels.ConfigurationWizards
{
    public class WizardViewModelBase : ViewModelBase
    {
        private readonly Wizard _wizard = new Wizard();
        private object _activeStep;

        public WizardViewModelBase(Dispatcher dispatcher) : base(dispatcher)
        {
            _wizard.CurrentStepChanged += (sender, o) => ActiveStep = o.ViewModel;
        }

        protected Wizard Wizard => _wizard;

        public object ActiveStep
        {
            get { return _activeStep; }
            set
            {
                _activeStep = value;
                // Notifies on every assignment, even when the value is unchanged.
                OnPropertyChanged("ActiveStep");
            }
        }
    }
}
