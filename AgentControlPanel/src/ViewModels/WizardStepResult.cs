/*
 * Outcome of a wizard step: go back, go forward or cancel.
 */
namespace Agent.ControlPanel.ViewModels
{
    public enum WizardStepResult
    {
        Back,
        Next,
        Cancel
    }
}
