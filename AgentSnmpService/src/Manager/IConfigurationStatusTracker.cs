/*
 * Reports the current ConfigurationStatus of the agent's location settings.
 */
namespace Agent.SnmpService.Manager
{
	using Agent.Data.Remote;

	public interface IConfigurationStatusTracker
	{
		ConfigurationStatus GetConfigurationStatus();
	}
}
