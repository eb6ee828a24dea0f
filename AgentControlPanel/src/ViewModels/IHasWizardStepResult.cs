/*
 * Exposes how a wizard step ended: back, next or cancel.
 */
namespace Agent.ControlPanel.ViewModels
{
    public interface IHasWizardStepResult
    {
        WizardStepResult StepResult { get; }
    }
}
