/*
 * Provides the proxy option for automatic proxy detection: it has a fixed title, holds no state,
 * and applying it only calls AutoDetectedProxy on the target settings.
 */
using System.Windows.Threading;
using Agent.Data.Remote;

namespace Agent.ControlPanel.ViewModels
{
    public class AutodetectProxySettingsViewModel : ViewModelBase, IProxyDetails
    {
        public string Title
        {
            get
            {
                return "Automatic proxy detection";
            }
        }

        public void ApplyTo(AgentProxySettings target)
        {
            target.AutoDetectedProxy();
        }

        public AutodetectProxySettingsViewModel(Dispatcher dispatcher) : base(dispatcher)
        {
        }
    }
}
