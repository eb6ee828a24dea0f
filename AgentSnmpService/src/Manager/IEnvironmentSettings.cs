/*
 * Exposes the agent's account id, data collector id, configured flag and current AgentSettings,
 * with async events raised for changes of the settings and of the location.
 */
namespace Agent.SnmpService.Manager
{
	using System;
	using System.Threading.Tasks;
	using Agent.Data.Remote;

	public interface IEnvironmentSettings
	{
		Guid AccountId { get; }
		Guid DataCollectorId { get; }
		bool IsConfigured { get; }
		AgentSettings Settings { get; }

		event Func<Task> SettingsChanged;
		event Func<Task> LocationChanged;

		void Invalidate();
		Task TryChangeSettings(AgentSettings settings);
		void MarkAsConfigured();
	}
}
