/*
 * Holds the editable HTTPS proxy address, port and optional credentials, and raises change
 * notifications for each. The port is not stored separately: it is read from and written into the
 * stored URI, so a change to either one notifies both properties. ApplyTo copies the proxy address
 * to the settings object, then either the credentials or a no-authentication choice, depending on
 * IsAuthenticationEnabled.
 */
using System;
using System.Windows.Threading;
using Agent.Data.Remote;

namespace Agent.ControlPanel.ViewModels
{
    public class HttpsProxySettingsViewModel : ViewModelBase, IProxyDetails
    {
        public HttpsProxySettingsViewModel(Dispatcher dispatcher) : base(dispatcher)
        {
        }

        public string Title
        {
            get
            {
                return "HTTPS proxy";
            }
        }

        /// <summary>
        /// Single source of truth for both ProxyUrl and ProxyPort.
        /// </summary>
        Uri _proxyUrl;

        public Uri ProxyUrl
        {
            get
            {
                return _proxyUrl;
            }
            set
            {
                // The static object.Equals handles a null on either side, so assigning null when
                // the URI is already null does nothing.
                if(Equals(value, _proxyUrl))
                {
                    return;
                }
                // The URI is rebuilt through UriBuilder from its original text, so the stored
                // value is always absolute. UriBuilder gives http to text that has no scheme.
                var ub = new UriBuilder(value.OriginalString);
                _proxyUrl = ub.Uri;
                OnPropertyChanged("ProxyUrl");
                // ProxyPort is derived from _proxyUrl, so its bindings must also be told to
                // refresh.
                OnPropertyChanged("ProxyPort");
            }
        }

        public int? ProxyPort
        {
            get
            {
                // Null while no URI is set, so a bound port box can show empty.
                if(_proxyUrl == null)
                {
                    return null;
                }
                return _proxyUrl.Port;
            }
            set
            {
                // A port equal to the current one is skipped before any rebuild, so the URI is not
                // replaced and no notifications are raised.
                if(_proxyUrl.Port == value)
                {
                    return;
                }
                var ub = new UriBuilder(ProxyUrl);
                ub.Port = value ?? -1;
                // The new URI goes through the ProxyUrl setter, so it is rebuilt and both change
                // notifications fire.
                ProxyUrl = ub.Uri;
            }
        }

        string _username;

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                if(value == _username)
                {
                    return;
                }
                _username = value;
                OnPropertyChanged("Username");
            }
        }

        string _password;

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if(value == _password)
                {
                    return;
                }
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        string _domain;

        public string Domain
        {
            get
            {
                return _domain;
            }
            set
            {
                if(value == _domain)
                {
                    return;
                }
                _domain = value;
                OnPropertyChanged("Domain");
            }
        }

        bool _isAuthenticationEnabled;

        public bool IsAuthenticationEnabled
        {
            get
            {
                return _isAuthenticationEnabled;
            }
            set
            { // ReSharper disable once RedundantCheckBeforeAssignment
                if(_isAuthenticationEnabled != value)
                {
                    _isAuthenticationEnabled = value;
                    OnPropertyChanged("IsAuthenticationEnabled");
                }
            }
        }

        public void ApplyTo(AgentProxySettings target)
        {
            target.HttpProxy(ProxyUrl);
            // Username, Password and Domain stay in this view model when authentication is off,
            // but only WithoutAuthentication reaches the target.
            if(IsAuthenticationEnabled)
            {
                target.WithAuthentication(Username, Password, Domain);
            }
            else
            {
                target.WithoutAuthentication();
            }
        }
    }
}
