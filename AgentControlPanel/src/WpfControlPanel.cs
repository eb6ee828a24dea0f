/*
 * Hosts the control panel in a WPF application. Start builds a bootstrapper from the injected
 * settings, feature profile and control interface and starts it against the application, and Stop
 * shuts the application down.
 */
using System.Windows;
using Agent.SnmpService;
using Agent.SnmpService.FeatureFlagging;
using Agent.Data.Remote;
using Agent.SnmpService.Manager;

namespace Agent.ControlPanel
{
    public class WpfControlPanel : IAgentControlPanel, IApplication
    {
        private readonly Application _wpfApplication;
        private readonly IFeatureProfile _featureProfile;
        private readonly IEnvironmentSettings _environmentSettings;
        private readonly IAgentControlInterface _controlInterface;

        public WpfControlPanel(Application wpfApplication, IFeatureProfile featureProfile, IAgentControlInterface controlInterface, IEnvironmentSettings environmentSettings)
        {
            _wpfApplication = wpfApplication;
            _featureProfile = featureProfile;
            _environmentSettings = environmentSettings;
            _controlInterface = controlInterface;
        }

        public void Start()
        {
            // A new bootstrapper is created on every Start call, so nothing from an earlier start
            // is reused here.
            var bootstrapper = new ControlPanelBoostraper(_environmentSettings, _featureProfile, _controlInterface);
            bootstrapper.Start(_wpfApplication).PreserveStackTrace();
        }

        public void Stop()
        {
            _wpfApplication.Shutdown();
        }
    }

}
