using System.Windows.Threading;
using Agent.Data.Remote;

namespace Agent.ControlPanel.ViewModels
{
    /// <summary>
    /// The proxy part of the configuration: one of the no-proxy, automatic detection and HTTPS
    /// proxy details is selected. Changing the choice or the HTTPS proxy fields raises
    /// PropertyChanged, so the configuration rebuilds its connection.
    /// </summary>
    public class ProxySettingsViewModel : ViewModelBase
    {
        private readonly NoProxySettingsViewModel _noProxy;
        private readonly AutodetectProxySettingsViewModel _autodetect;
        private IProxyDetails _selectedProxyDetails;

        /// <summary>
        /// The choices are the same with and without isStandalone; the flag is not used.
        /// </summary>
        public ProxySettingsViewModel(Dispatcher dispatcher, bool isStandalone)
            : base(dispatcher)
        {
            _noProxy = new NoProxySettingsViewModel(dispatcher);
            _autodetect = new AutodetectProxySettingsViewModel(dispatcher);
            HttpsProxy = new HttpsProxySettingsViewModel(dispatcher);
            HttpsProxy.PropertyChanged += (sender, args) => OnPropertyChanged(nameof(HttpsProxy));
            ProxyDetails = new IProxyDetails[] { _noProxy, _autodetect, HttpsProxy };
            _selectedProxyDetails = _autodetect;
        }

        public HttpsProxySettingsViewModel HttpsProxy { get; private set; }

        /// <summary>
        /// The choices in the order the view lists them.
        /// </summary>
        public IProxyDetails[] ProxyDetails { get; private set; }

        public IProxyDetails SelectedProxyDetails
        {
            get { return _selectedProxyDetails; }
            set
            {
                if (ReferenceEquals(value, _selectedProxyDetails))
                {
                    return;
                }

                _selectedProxyDetails = value;
                OnPropertyChanged(nameof(SelectedProxyDetails));
            }
        }

        /// <summary>
        /// Selects the details that match the stored proxy; a manual proxy also fills the HTTPS
        /// proxy fields. Null settings select automatic detection, the default of new settings.
        /// </summary>
        public void LoadFrom(AgentProxySettings settings)
        {
            if (settings != null && settings.ProxyType == ProxyType.None)
            {
                SelectedProxyDetails = _noProxy;
            }
            else if (settings != null && settings.ProxyType == ProxyType.Manual)
            {
                HttpsProxy.ProxyUrl = settings.ProxyUri;
                HttpsProxy.IsAuthenticationEnabled = settings.IsAuthenticationEnabled;
                HttpsProxy.Username = settings.Username;
                HttpsProxy.Password = settings.Password;
                HttpsProxy.Domain = settings.Domain;
                SelectedProxyDetails = HttpsProxy;
            }
            else
            {
                SelectedProxyDetails = _autodetect;
            }
        }
    }
}
