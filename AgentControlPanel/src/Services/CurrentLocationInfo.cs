using System;
using System.Threading;
using System.Threading.Tasks;
using Agent.Data.Remote;

namespace Agent.ControlPanel.Services
{
    /// <summary>
    /// Asks the agent which location a connection leads to (IAgentControlInterface.ValidateConnection)
    /// and keeps the answer for the saved connection.
    /// </summary>
    public class CurrentLocationInfo
    {
        private readonly IAgentControlInterface _agentControl;

        public CurrentLocationInfo(IAgentControlInterface agentControl)
        {
            _agentControl = agentControl;
            CanConnectToTheServer = true;
        }

        /// <summary>
        /// False after the last lookup could not reach the server.
        /// </summary>
        public bool CanConnectToTheServer { get; private set; }

        /// <summary>
        /// The location of the saved connection as of the last Refresh; null when unknown.
        /// </summary>
        public LocationInfo CurrentLocation { get; private set; }

        /// <summary>
        /// Looks up the saved connection's location; any failure leaves it unknown.
        /// </summary>
        public async Task Refresh(AgentConnectionSettings savedConnection)
        {
            try
            {
                CurrentLocation = await GetLocationInfo(savedConnection, new CancellationTokenSource());
            }
            catch (Exception)
            {
                CurrentLocation = null;
            }
        }

        /// <summary>
        /// Runs the lookup off the calling thread. Null means the server does not know the
        /// location; CannotConnectToTheServerException means it could not be reached, and a
        /// cancelled lookup throws OperationCanceledException.
        /// </summary>
        public async Task<LocationInfo> GetLocationInfo(AgentConnectionSettings settings, CancellationTokenSource cancellation)
        {
            try
            {
                var location = await Task.Run(() => _agentControl.ValidateConnection(settings), cancellation.Token);
                cancellation.Token.ThrowIfCancellationRequested();
                CanConnectToTheServer = true;
                return location;
            }
            catch (CannotConnectToTheServerException)
            {
                CanConnectToTheServer = false;
                throw;
            }
        }
    }
}
