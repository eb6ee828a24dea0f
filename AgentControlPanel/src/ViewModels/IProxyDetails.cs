using Agent.Data.Remote;

namespace Agent.ControlPanel.ViewModels
{
    /// <summary>
    /// Represents a class containing edited information about a specific proxy configuration
    /// </summary>
    public interface IProxyDetails
    {
        /// <summary>
        /// Gets the title of the proxy details
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Copies current information into the <paramref name="target"/>
        /// </summary>
        /// <param name="target">Proxy model to update</param>
        void ApplyTo(AgentProxySettings target);
    }
}
