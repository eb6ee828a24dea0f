namespace Agent.SnmpService.Manager
{
    /// <summary>
    /// Returns the poll table chosen by both the model and the agent version.
    /// </summary>
    public interface IPollTableSource
    {
        PollTable GetPollTableFor(ModelDescriptor modelDescriptor, string agentVersion);
    }
}
