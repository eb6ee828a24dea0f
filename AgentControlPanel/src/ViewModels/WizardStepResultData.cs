/*
 * Small carriers for wizard navigation: a step result alone, a step result with typed data, and
 * event arguments holding a view model as an object. Values are set only in constructors.
 */
namespace Agent.ControlPanel.ViewModels
{
    public class WizardStepResultData : IHasWizardStepResult
    {
        public WizardStepResult StepResult { get; private set; }

        public WizardStepResultData(WizardStepResult stepResult)
        {
            StepResult = stepResult;
        }
    }

    /// <summary>
    /// Keeps the same IHasWizardStepResult contract as the non-generic form and adds a Data payload
    /// of the caller's chosen type.
    /// </summary>
    public class WizardStepResultData<TResult> : IHasWizardStepResult
    {
        public WizardStepResult StepResult { get; private set; }

        public TResult Data { get; private set; }

        public WizardStepResultData(WizardStepResult stepResult, TResult data)
        {
            StepResult = stepResult;

            Data = data;
        }
    }

    public class WizardStepChangedEventArgs : System.EventArgs
    {
        public object ViewModel { get; private set; }

        public WizardStepChangedEventArgs(object viewModel)
        {
            ViewModel = viewModel;
        }
    }
}
