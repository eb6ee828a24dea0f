namespace Agent.SnmpService
{
    /// <summary>
    /// Tells whether the reports sender is currently running or stopped.
    /// </summary>
    public enum ReportsSenderStatus
    {
        Running,
        Stopped
    }
}
