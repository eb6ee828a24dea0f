namespace Agent.ControlPanel.ViewModels.ConfigurationWizards
{
    /// <summary>
    /// Outcome of the first-time setup of the agent.
    /// </summary>
    public enum FirstTimeSetupResult
    {
        /// <summary>
        /// Cancelled is 0, the default value, so an unset result never reads as success.
        /// </summary>
        Cancelled,
        Success
    }
}
