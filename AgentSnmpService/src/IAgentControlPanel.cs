namespace Agent.SnmpService
{
	/// <summary>
	/// Gives the control panel access to the agent: the pipe host in the service, the window in
	/// the standalone panel.
	/// </summary>
	public interface IAgentControlPanel
	{
		void Start();
		void Stop();
	}
}
