/*
 * Carries data for the configuration wizard: a data collector's identity with its account, and the
 * result of the step that asks whether to reuse the last data collector, which pairs a navigation
 * outcome with the chosen collector's id when moving forward.
 */
using System;

namespace Agent.ControlPanel.ViewModels.ConfigurationWizards
{
    public class DataCollectorMetadata
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid AccountId { get; set; }
        public string AccountName { get; set; }
    }

    public class AskForUsingLastDataCollectorResult : IHasWizardStepResult
    {
        public Guid LastUsedDataCollectorId { get; private set; }
        public WizardStepResult StepResult { get; private set; }

        public AskForUsingLastDataCollectorResult(WizardStepResult stepResult)
        {
            StepResult = stepResult;
        }

        /// <summary>
        /// Choosing a collector always means moving on, so the step result is fixed to Next.
        /// </summary>
        public AskForUsingLastDataCollectorResult(Guid lastUsedDataCollectorId)
        {
            LastUsedDataCollectorId = lastUsedDataCollectorId;
            StepResult = WizardStepResult.Next;
        }

        public static readonly AskForUsingLastDataCollectorResult Cancelled = new AskForUsingLastDataCollectorResult(WizardStepResult.Cancel);
        public static readonly AskForUsingLastDataCollectorResult Back = new AskForUsingLastDataCollectorResult(WizardStepResult.Back);
    }
}
