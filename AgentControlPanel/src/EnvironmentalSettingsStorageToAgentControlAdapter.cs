/*
 * Presents the agent service's configuration as environment settings storage: reads fetch the
 * whole configuration through the control interface and take one field, while writes go through
 * its change-settings and mark-configured calls. Every call runs inside UseServiceClient, which
 * turns any failure into an AgentStartupException with a localized message naming the agent
 * application.
 */
using Agent.ControlPanel.Branding;
using Agent.ControlPanel.Cultures;
using Agent.Data.Remote;
using Agent.SnmpService.Manager;
using System;
using Agent.ControlPanel.Services;

namespace Agent.ControlPanel
{
    public class EnvironmentalSettingsStorageToAgentControlAdapter : IEnvironmentSettingsStorage
    {
        private readonly IAgentControlInterface _agentControlInterface;

        public EnvironmentalSettingsStorageToAgentControlAdapter(IAgentControlInterface agentControlInterface)
        {
            _agentControlInterface = agentControlInterface;
        }

        /// <summary>
        /// Fetches a fresh configuration on each call; nothing is cached here.
        /// </summary>
        public Guid GetDataCollectorId()
        {
            return this.UseServiceClient(() => _agentControlInterface.GetAgentConfiguration()).DataCollectorId;
        }

        public void ResetDataCollectorId()
        {
            throw new NotImplementedException("Reset data collector id has not been implemented");
        }


        public AgentSettings LoadSettings()
        {
            return this.UseServiceClient(() => _agentControlInterface.GetAgentConfiguration());
        }

        public void SaveSettings(AgentSettings settings)
        {
            UseServiceClient(() =>
                _agentControlInterface.TryChangeSettings(settings)
            );
        }

        public bool GetIsConfigured()
        {
            return this.UseServiceClient(() => _agentControlInterface.GetAgentConfiguration()).IsConfigured;
        }

        /// <summary>
        /// Only true is accepted; false throws before the service is contacted.
        /// </summary>
        public void SetIsConfigured(bool value)
        {
            if (!value)
            {
                throw new NotSupportedException("Cannot set IsConfigured to false");
            }

            UseServiceClient(() => _agentControlInterface.MarkAsConfigured());
        }

        /// <summary>
        /// Runs the call and rethrows any exception as AgentStartupException. The
        /// unavailable-service case is caught first so it gets its own message, while any other
        /// error gets a generic connection message with the original error's text appended.
        /// </summary>
        private TResult UseServiceClient<TResult>(Func<TResult> method)
        {
            try
            {
                return method();
            }
            catch (AgentControlServiceIsNotAvailableException inaccesibleServiceException)
            {
                throw new AgentStartupException(
                    string.Format(Resources.ServiceIsNotRunning, Branding.Branding.AgentApplicationName),
                    inaccesibleServiceException);
            }
            catch (Exception unexpectedError)
            {
                throw new AgentStartupException(
                    string.Format(Resources.CannotConnectToWindowsService, Branding.Branding.AgentApplicationName) +
                        unexpectedError.Message,
                    unexpectedError);
            }
        }

        /// <summary>
        /// Wraps the action as a function returning null so both overloads share one error
        /// translation.
        /// </summary>
        private void UseServiceClient(Action method)
        {
            this.UseServiceClient<object>(() =>
            {
                method();
                return null;
            });
        }
    }
}
