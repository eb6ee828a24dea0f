/*
 * Contract for running agent configuration from environment settings, with a title to show.
 */
using Agent.SnmpService.Manager;
using System.Threading.Tasks;

namespace Agent.ControlPanel.ViewModels.ConfigurationWizards
{
    public interface ICanPerformAgentConfiguration
    {
        Task<FirstTimeSetupResult> PerformAgentConfiguration(IEnvironmentSettings environmentSettings);

        string Title { get; }
    }
}
