namespace Agent.ControlPanel.ViewModels.ConfigurationWizards
{
    /// <summary>
    /// The data collector the user chose, or a step result alone (Back or Cancel) with no
    /// collector.
    /// </summary>
    public class ChooseTargetDataCollectorResult : IHasWizardStepResult
    {
        public DataCollectorMetadata DataCollector { get; private set; }
        public DataCollectorType DataCollectorType { get; private set; }
        public WizardStepResult StepResult { get; private set; }

        public ChooseTargetDataCollectorResult(WizardStepResult stepResult)
        {
            StepResult = stepResult;
        }

        /// <summary>
        /// Choosing a collector always means moving forward, so StepResult is fixed to Next.
        /// </summary>
        public ChooseTargetDataCollectorResult(DataCollectorMetadata dataCollector, DataCollectorType dataCollectorType)
        {
            DataCollector = dataCollector;
            DataCollectorType = dataCollectorType;
            StepResult = WizardStepResult.Next;
        }
    }
}
