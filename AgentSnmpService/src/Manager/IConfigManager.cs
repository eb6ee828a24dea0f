namespace Agent.SnmpService.Manager
{
	using System;

	/// <summary>
	/// Loads the settings of the agent's location from the server and keeps them current.
	/// </summary>
	public interface IConfigManager : IDisposable
	{
		void SetLocation(Guid locationId);
	}
}
