using System;

namespace Agent.ControlPanel.Services
{
    /// <summary>
    /// Raised when the agent's control service cannot be reached, for example because the service
    /// is not running. The inner exception is the original communication failure.
    /// </summary>
    public class AgentControlServiceIsNotAvailableException : Exception
    {
        public AgentControlServiceIsNotAvailableException(Exception innerException)
            : base(Cultures.Resources.AgentControlServiceIsNotAvailable, innerException)
        {
        }
    }
}
