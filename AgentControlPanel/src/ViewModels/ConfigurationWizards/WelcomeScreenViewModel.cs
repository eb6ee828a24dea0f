/*
 * Turns a wizard step into an awaitable. ShowWelcomeScreen creates a fresh TaskCompletionSource
 * and returns its task, and the Next or Cancel command completes that task with the chosen result.
 */
#region

using System.Threading.Tasks;
using System.Windows.Input;
using Agent.ControlPanel.Infrastructure;

#endregion

namespace Agent.ControlPanel.ViewModels.ConfigurationWizards
{
    public class WelcomeScreenViewModel
    {
        private TaskCompletionSource<WizardStepResult> _stepResult;

        public ICommand Next { get; private set; }
        public ICommand Cancel { get; private set; }

        public WelcomeScreenViewModel()
        {
            // ShowWelcomeScreen must run first, since _stepResult starts null.
            Next = new DelegateCommand(() => _stepResult.SetResult(WizardStepResult.Next));
            Cancel = new DelegateCommand(() => _stepResult.SetResult(WizardStepResult.Cancel));
        }

        public Task<WizardStepResult> ShowWelcomeScreen()
        {
            _stepResult = new TaskCompletionSource<WizardStepResult>();
            return _stepResult.Task;
        }
    }
}
