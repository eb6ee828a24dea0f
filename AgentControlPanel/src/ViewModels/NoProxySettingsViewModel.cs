/*
 * Proxy option for running without a proxy: its title is fixed text, and applying it calls NoProxy
 * on the target settings.
 */
using System.Windows.Threading;
using Agent.Data.Remote;

namespace Agent.ControlPanel.ViewModels
{
    public class NoProxySettingsViewModel : ViewModelBase, IProxyDetails
    {
        public string Title
        {
            get { return "No proxy"; }
        }

        public void ApplyTo(AgentProxySettings target)
        {
            target.NoProxy();
        }

        public NoProxySettingsViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }
    }
}
