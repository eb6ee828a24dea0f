namespace Agent.SnmpService.Manager
{
	using System;
	using Agent.Data.Remote;

	/// <summary>
	/// Where the agent's settings are kept: the settings file in the service, the control service
	/// in the panel.
	/// </summary>
	public interface IEnvironmentSettingsStorage
	{
		AgentSettings LoadSettings();
		void SaveSettings(AgentSettings settings);
		Guid GetDataCollectorId();
		void ResetDataCollectorId();
		bool GetIsConfigured();
		void SetIsConfigured(bool value);
	}
}
