namespace Agent.ControlPanel.ViewModels.ConfigurationWizards
{
    /// <summary>
    /// The answer of IDataCollectorProvider.GetTargetDataCollector. Nothing provides or reads one
    /// yet, so it carries nothing.
    /// </summary>
    public class ChooseTargetDataCollectorResult
    {
    }
}
