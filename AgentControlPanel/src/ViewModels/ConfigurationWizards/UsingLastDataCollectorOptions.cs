/*
 * Choice between reusing the last data collector and creating one.
 */
namespace Agent.ControlPanel.ViewModels.ConfigurationWizards
{
    public enum UsingLastDataCollectorOptions
    {
        UseLastUsedDataCollector,
        CreateNewDataCollector
    }
}
