/*
 * Backs the agent settings screen. It copies the saved AgentSettings into bindable properties, and
 * rebuilds an AgentConnectionSettings whenever the location id, SSL choice or proxy details
 * change. It then asks CurrentLocationInfo to look up the location for those settings, exposing
 * the outcome through LocationInfo, CanConnectToTheServer and the validity properties derived from
 * them. Saving builds a fresh AgentSettings, asks for confirmation when an existing location id
 * changes, hands the settings to IEnvironmentSettings and raises RequestClose. Resetting the data
 * collector writes settings with an empty location id and restarts the process. The
 * _isInitializing flag keeps the constructor's property assignments from starting lookups.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Agent.AutoUpdater;
using Agent.ControlPanel.Branding;
using Agent.ControlPanel.Cultures;
using Agent.ControlPanel.Infrastructure;
using Agent.ControlPanel.Services;
using Agent.ControlPanel.Views;
using Agent.Data.Remote;
using Agent.SnmpService;
using Agent.SnmpService.FeatureFlagging;
using Agent.SnmpService.Manager;
using QuaroRen.Extensions;

namespace Agent.ControlPanel.ViewModels
{
    public class ConfigurationViewModel : ViewModelBase, IDataErrorInfo
    {
        private readonly IEnvironmentSettings _environmentSettings;
        private readonly CurrentLocationInfo _locationInfoSubscription;
        private readonly IReportingWrapper _reporting;
        private readonly AgentSettings _originalSettings;
        private readonly LocationInfo _originalLocationInfo;
        /// <summary>
        /// Id of the most recent LoadLocationInfo call; a call that finishes after a newer one has
        /// started sees a different id here and drops its result.
        /// </summary>
        private Guid _currentRequest;

        private Guid _locationId;
        private bool _useSecureConnection;
        private bool _autoUpdateEnabled;
        private CultureInfo _uiCulture;
        private bool _enableSmtpReports;
        private string _emailReportsReceiver;
        private string _serverUrl;
        private bool _canConnectToTheServer;
        private LocationInfo _locationInfo;
        private bool _isLoading;
        private bool _isInitializing;
        /// <summary>
        /// Location id supplied by the LocationId feature, parsed in the constructor; null when the
        /// feature is absent. ReloadAutoLocationId copies it into LocationId.
        /// </summary>
        private Guid? _autoLocationId;
        /// <summary>
        /// Cancellation source of the lookup in progress; a new lookup cancels it, and the lookup
        /// that is still current clears it when done.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public AgentConnectionSettings CurrentConnectionSettings
        {
            get; private set;
        }

        public bool DataCollectorIdReadOnly
        {
            get; private set;
        }

        /// <summary>
        /// The reset button is shown only when the id cannot be edited directly. Computed rather
        /// than stored: a field of type Visibility keeps Mono (the tests) from loading this class.
        /// </summary>
        public Visibility DataCollectorResetButtonVisibility
        {
            get { return DataCollectorIdReadOnly ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool AllowChangeSSLSettings
        {
            get { return !SystemSettings.IsStandalone; }
        }

        public bool CanConnectToTheServer
        {
            get { return _canConnectToTheServer; }
            private set
            {
                // ConfigurationError checks this value first, so its notification is raised
                // together with this one.
                if (value.Equals(_canConnectToTheServer))
                    return;
                _canConnectToTheServer = value;
                OnPropertyChanged(nameof(CanConnectToTheServer));
                OnPropertyChanged(nameof(ConfigurationError));
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(IsConfigured));
            }
        }

        public LocationInfo LocationInfo
        {
            get { return _locationInfo; }
            set
            {
                if (Equals(value, _locationInfo))
                    return;
                _locationInfo = value;
                // IsValidConfiguration, HasErrors, IsConfigured and ConfigurationError are all
                // computed from LocationInfo, so their notifications follow.
                OnPropertyChanged(nameof(LocationInfo));
                OnPropertyChanged(nameof(IsValidConfiguration));
                OnPropertyChanged(nameof(ConfigurationError));
                OnPropertyChanged(nameof(HasErrors));
                OnPropertyChanged(nameof(IsConfigured));
            }
        }

        public bool AutoUpdateEnabled
        {
            get { return _autoUpdateEnabled; }
            set
            {
                if (value.Equals(_autoUpdateEnabled))
                    return;
                _autoUpdateEnabled = value;
                OnPropertyChanged(nameof(AutoUpdateEnabled));
            }
        }

        public CultureInfo UiCulture
        {
            get { return _uiCulture; }
            set
            {
                if (value.Equals(_uiCulture))
                    return;
                _uiCulture = value;
                OnPropertyChanged(nameof(UiCulture));
            }
        }

        public bool EnableSmtpReports
        {
            get { return _enableSmtpReports; }
            set
            {
                if (value.Equals(_enableSmtpReports))
                    return;
                _enableSmtpReports = value;
                OnPropertyChanged(nameof(EnableSmtpReports));
                // EmailReportsReceiverEnabled is derived from this flag, so it is notified as
                // well.
                OnPropertyChanged(nameof(EmailReportsReceiverEnabled));
            }
        }

        public string EmailReportsReceiver
        {
            get { return _emailReportsReceiver; }
            set
            {
                if (value == _emailReportsReceiver)
                    return;
                _emailReportsReceiver = value;
                OnPropertyChanged(nameof(EmailReportsReceiver));
            }
        }

        public bool EmailReportsReceiverEnabled
        {
            // The constructor forwards Smtp's IsSettingsValid changes as a notification for this
            // property, keeping it current when either part changes.
            get { return this.EnableSmtpReports && this.Smtp.IsSettingsValid; }
        }

        public Guid LocationId
        {
            get { return _locationId; }
            set
            {
                if (value.Equals(_locationId))
                    return;
                _locationId = value;
                OnPropertyChanged(nameof(LocationId));
                // Each change rebuilds the connection settings, which starts a new location lookup
                // when the rebuilt settings differ (never during construction).
                RebuildCurrentConnectionSettings();
            }
        }

        public string ServerUrl
        {
            get { return _serverUrl; }
            set
            {
                if (value == _serverUrl)
                    return;
                _serverUrl = value;
                OnPropertyChanged(nameof(ServerUrl));
            }
        }

        public bool UseSecureConnection
        {
            get { return _useSecureConnection; }
            set
            {
                if (value.Equals(_useSecureConnection))
                    return;
                _useSecureConnection = value;
                this.OnPropertyChanged(nameof(UseSecureConnection));
                this.RebuildCurrentConnectionSettings();
            }
        }

        public ProxySettingsViewModel Proxy
        {
            get; private set;
        }

        public SmtpSettingsViewModel Smtp
        {
            get; private set;
        }

        public bool HasErrors
        {
            get { return !IsValidConfiguration; }
        }

        public bool IsValidConfiguration
        {
            // Valid means the last lookup returned a location; LoadLocationInfo sets LocationInfo
            // to null on any failure.
            get { return LocationInfo != null; }
        }

        public bool IsConfigured
        {
            // This also gates the ShowDiscoverySettings command, so discovery is unavailable while
            // a lookup runs or after one failed.
            get { return IsValidConfiguration && !IsLoading; }
        }

        public ICommand SaveSettings
        {
            get; private set;
        }

        public ICommand ResetDataCollector
        {
            get; private set;
        }

        public ICommand ShowDiscoverySettings
        {
            get;
            private set;
        }

        public event EventHandler RequestClose;

        public ConfigurationViewModel(Dispatcher dispatcher,
            IEnvironmentSettings environmentSettings,
            CurrentLocationInfo locationInfoSubscription,
            IReportingWrapper reporting,
            IFeatureProfile businessFeatures)
            : base(dispatcher)
        {
            // Written to the field, not the property, so no change notifications are raised here.
            _canConnectToTheServer = locationInfoSubscription.CanConnectToTheServer;
            _environmentSettings = environmentSettings;
            _locationInfoSubscription = locationInfoSubscription;
            _reporting = reporting;
            // Keeps RebuildCurrentConnectionSettings from doing anything until the end of the
            // constructor, so filling in LocationId, UseSecureConnection and the proxy starts no
            // lookups.
            _isInitializing = true;

            Proxy = new ProxySettingsViewModel(dispatcher,
                businessFeatures.HasFeature(Features.Standalone));

            _originalSettings = environmentSettings.Settings;

            // Starts from the saved connection, so the first later rebuild is compared against it;
            // a rebuild that yields an equal object starts no lookup.
            this.CurrentConnectionSettings = _originalSettings.Connection;

            this.ServerUrl = SystemSettings
                .GetConfigServiceUri(_originalSettings.Connection.UseSSL)
                .ToString();
            Proxy.LoadFrom(this._originalSettings.Connection.Proxy);
            // A missing saved location id is shown as Guid.Empty; BuildConnectionSettings turns
            // Guid.Empty back into null.
            LocationId = _originalSettings.Connection.LocationId ?? Guid.Empty;
            if (businessFeatures.HasFeature(Features.LocationId))
            {
                var autoLocationId = businessFeatures.GetFeature(Features.LocationId);
                // Guid.Parse throws FormatException if the feature value is not a GUID, which ends
                // construction with that exception.
                _autoLocationId = Guid.Parse(autoLocationId.Value);
            }
            this.UseSecureConnection = _originalSettings.Connection.UseSSL;
            this.AutoUpdateEnabled = _originalSettings.EnableAutoUpdate;
            this.UiCulture = CultureInfo.GetCultureInfo(_originalSettings.UiCultureCode);
            this.EnableSmtpReports = _originalSettings.Connection.EnableSmtpReports;
            this.EmailReportsReceiver = _originalSettings.Connection.EmailReportsReceiver;

            // Kept apart from LocationInfo so the confirmation prompts name the location that was
            // active when the screen opened, even after edits change LocationInfo.
            this._originalLocationInfo = locationInfoSubscription.CurrentLocation;
            this.LocationInfo = _originalLocationInfo;

            // Any proxy property change triggers a rebuild; the rebuild starts a lookup only if
            // the resulting settings differ.
            Proxy.PropertyChanged += (sender, args) => RebuildCurrentConnectionSettings();
            // Smtp is created after the properties above are set; this works because
            // _isInitializing stops BuildConnectionSettings, which calls Smtp.BuildSettings, from
            // running earlier.
            Smtp = new SmtpSettingsViewModel(dispatcher);
            Smtp.ApplySettings(_originalSettings.Connection.Smtp);
            this.Smtp.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "IsSettingsValid")
                {
                    OnPropertyChanged(nameof(this.EmailReportsReceiverEnabled));
                }
            };

            SaveSettings = new AwaitableDelegateCommand(Save);
            ResetDataCollector = new AwaitableDelegateCommand(ResetDataCollectorIdIfConfirmed);
            // With the CreateAccount feature the id field is read-only and the reset button is
            // shown instead.
            DataCollectorIdReadOnly = businessFeatures.HasFeature(Features.CreateAccount);

            // Enabled only while IsConfigured, that is, a location was found and no lookup is
            // running.
            ShowDiscoverySettings = new AwaitableDelegateCommand(async () =>
            {
                // The API client is built from the current, possibly unsaved, connection settings,
                // so discovery settings load through the SSL and proxy choices being edited.
                var api = HttpAgentServerApi.Create(
                    SystemSettings.GetAgentServerApiEndpoint(CurrentConnectionSettings.UseSSL),
                    Agent.SnmpService.ProxyExtensions.CreateDefaultProxySettings(this.CurrentConnectionSettings.Proxy)
                );
                var viewModel = new DiscoverySettingsWindowViewModel(Dispatcher, api);
                var window = new DiscoverySettingsWindow(viewModel);

                // Settings are loaded before the dialog opens; ShowDialog blocks until the window
                // closes.
                await viewModel.LoadCurrentSettings(LocationId);
                window.ShowDialog();
            }, () => { return this.IsConfigured; });

            // From here on, property changes rebuild the connection settings and may start
            // lookups.
            _isInitializing = false;
        }

        public void OnRequestClose()
        {
            if (RequestClose != null)
                RequestClose(this, new EventArgs());
        }

        private async Task LoadLocationInfo(AgentConnectionSettings connectionSettings)
        {
            // Cancels the previous lookup's token before a new source replaces it.
            var cts = this._cancellationTokenSource;
            if (cts != null)
                cts.Cancel();
            cts = this._cancellationTokenSource = new CancellationTokenSource();
            // Example: call A stores id a, then call B stores b; when A completes, a differs from
            // b, so A returns without touching LocationInfo, IsLoading or the cancellation source,
            // and only B's completion updates them.
            var request = _currentRequest = Guid.NewGuid();
            IsLoading = true;
            try
            {
                var locationInfo = await _locationInfoSubscription.GetLocationInfo(connectionSettings,cts).PreserveStackTrace();
                if (request != _currentRequest)
                    return;
                CanConnectToTheServer = true;
                LocationInfo = locationInfo;
            }
            catch (Exception e)
            {
                if (request != _currentRequest)
                    return;
                // Only CannotConnectToTheServerException marks the server as unreachable; any
                // other failure keeps CanConnectToTheServer true and only clears LocationInfo.
                if (e is CannotConnectToTheServerException)
                    CanConnectToTheServer = false;
                else
                    CanConnectToTheServer = true;
                LocationInfo = null;
            }
            // A stale call exits here too, so it never clears IsLoading while the newer lookup is
            // still running.
            if (request != _currentRequest)
                return;
            IsLoading = false;
            _cancellationTokenSource = null;
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (value.Equals(_isLoading))
                    return;
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                OnPropertyChanged(nameof(IsValidConfiguration));
                // IsConfigured requires IsLoading to be false, so it is notified alongside.
                OnPropertyChanged(nameof(IsConfigured));
            }
        }

        /// <summary>
        /// AccountId and DataCollectorId always come from the saved settings, because this screen
        /// never edits them. IsConfigured records whether the last lookup succeeded. The connection
        /// is a new object, so the saved settings are never changed here.
        /// </summary>
        public AgentSettings BuildAgentSettings()
        {
            var settings = new AgentSettings();

            settings.Connection = BuildConnectionSettings();
            settings.EnableAutoUpdate = AutoUpdateEnabled;
            // Only the two-letter language name is stored, for example "de" for de-DE; the
            // constructor reads it back with CultureInfo.GetCultureInfo.
            settings.UiCultureCode = UiCulture.TwoLetterISOLanguageName;
            settings.AccountId = _originalSettings.AccountId;
            settings.DataCollectorId = _originalSettings.DataCollectorId;
            settings.IsConfigured = this.LocationInfo != null;
            return settings;
        }

        protected void RebuildCurrentConnectionSettings()
        {
            if (_isInitializing)
                return;

            var newSettings = BuildConnectionSettings();
            // Comparing against the last built settings keeps repeated or no-op edits from
            // starting duplicate lookups.
            if (!newSettings.Equals(CurrentConnectionSettings))
            {
                CurrentConnectionSettings = newSettings;
                // Not awaited: the setter returns while the lookup runs, and exceptions from the
                // lookup are caught inside LoadLocationInfo.
                LoadLocationInfo(CurrentConnectionSettings);
            }
        }

        protected AgentConnectionSettings BuildConnectionSettings()
        {
            var connectionSettings = new AgentConnectionSettings
            {
                LocationId = LocationId == Guid.Empty ? (Guid?)null : LocationId,
                Proxy = new AgentProxySettings(),
                UseSSL = UseSecureConnection,
                Smtp = this.Smtp.BuildSettings(),
                EnableSmtpReports = this.EnableSmtpReports,
                EmailReportsReceiver = this.EmailReportsReceiver,
            };
            // Copies the selected proxy details into the fresh AgentProxySettings object.
            Proxy.SelectedProxyDetails.ApplyTo(connectionSettings.Proxy);

            // Building settings also refreshes ServerUrl from the current SSL choice, so every
            // rebuild and save keeps the displayed URL in step.
            this.ServerUrl = Agent.AutoUpdater.SystemSettings.GetConfigServiceUri(UseSecureConnection).ToString();

            return connectionSettings;
        }

        private async Task ResetDataCollectorIdIfConfirmed()
        {
            // The three-way prompt appears only when reports are pending and the screen opened
            // with a known location; otherwise a plain yes/no confirmation is used.
            if (this._reporting.HasUnsentReports()
                    && this._originalLocationInfo != null)
            {
                switch (MessageBox.Show(
                            string.Format(Resources.UnsentReportDoYouWantToSend, this._originalLocationInfo.Name, this._originalLocationInfo.CompanyName),
                            Resources.YouHaveAnUnsentReport,
                            MessageBoxButton.YesNoCancel,
                            MessageBoxImage.Question))
                {
                    case MessageBoxResult.Yes:
                        // Yes asks the reporting wrapper to send pending reports, then resets; No
                        // resets without sending; Cancel leaves everything as it is.
                        this._reporting.TriggerReportSending(true);
                        await ResetDataCollectorId().PreserveStackTrace();
                        break;

                    case MessageBoxResult.No:
                        await ResetDataCollectorId().PreserveStackTrace();
                        break;

                    case MessageBoxResult.Cancel:
                        return;
                }
            }
            else if (MessageBox.Show(
                    Resources.ChangeDataCollectorIdAreYouSure,
                    Resources.ChangeDataCollectorId,
                    MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                await ResetDataCollectorId().PreserveStackTrace();
            }
        }

        private async Task ResetDataCollectorId()
        {
            var connectionSettings = this.BuildConnectionSettings();
            // Guid.Empty is written here directly, bypassing the mapping to null that
            // BuildConnectionSettings applies.
            connectionSettings.LocationId = Guid.Empty;

            // Only Connection and EnableAutoUpdate are set; the other AgentSettings members keep
            // whatever values its constructor gives them.
            var settings = new AgentSettings()
            {
                Connection = connectionSettings,
                EnableAutoUpdate = _originalSettings.EnableAutoUpdate,
            };

            await _environmentSettings.TryChangeSettings(settings).PreserveStackTrace();

            // Starts a new instance of the running executable, then ends this one with exit code
            // 2.
            Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName));
            Application.Current.Shutdown(2);
        }

        private async Task Save()
        {
            try
            {
                // The finally block resets this flag on every exit, including the early returns
                // and exceptions.
                this.IsSaving = true;
                var settings = BuildAgentSettings();
                // When nothing differs from the saved settings, nothing is written, but the window
                // still closes.
                if (!settings.Equals(this._originalSettings))
                {
                    // Confirmation is needed only when a saved location id exists and the new one
                    // differs; a first assignment (saved id null) is written without asking.
                    if (this._originalSettings.Connection.LocationId != null && this._originalSettings.Connection.LocationId != settings.Connection.LocationId)
                    {
                        if (this._reporting.HasUnsentReports()
                            && this._originalLocationInfo != null)
                        {
                            var answer = MessageBox.Show(string.Format(Resources.UnsentReportDoYouWantToSend, this._originalLocationInfo.Name, this._originalLocationInfo.CompanyName), Resources.YouHaveAnUnsentReport, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                            // Cancel leaves without saving and without closing, as No does below.
                            if (answer == MessageBoxResult.Cancel)
                            {
                                return;
                            }
                            if (answer == MessageBoxResult.Yes)
                            {
                                this._reporting.TriggerReportSending(true);
                            }
                            await _environmentSettings.TryChangeSettings(settings).PreserveStackTrace();
                        }
                        else if (MessageBox.Show(Resources.ChangeDataCollectorIdAreYouSure, Resources.ChangeDataCollectorId, MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            // No on the plain confirmation leaves without saving and without
                            // closing.
                            return;
                        }
                    }
                    await _environmentSettings.TryChangeSettings(BuildAgentSettings()).PreserveStackTrace();
                }
            }
            finally
            {
                // Runs on every exit, so the saving indicator never stays on after Cancel, No or a
                // failed write.
                IsSaving = false;
            }
            // Reached only without an early return; an exception from TryChangeSettings passes
            // through the finally block and skips closing.
            OnRequestClose();
        }

        private bool _isSaving;

        public bool IsSaving
        {
            get { return _isSaving; }
            set
            {
                if (value.Equals(_isSaving)) return;
                _isSaving = value;
                OnPropertyChanged(nameof(IsSaving));
            }
        }

        public string ConfigurationError
        {
            get
            {
                // Connectivity takes precedence: when the server is unreachable, the network
                // message is shown even if LocationInfo is also null.
                if (!CanConnectToTheServer)
                    return String.Format(Resources.MakeSureInternetSettingsAreCorrect, Branding.Branding.ApplicationName);

                return !IsValidConfiguration
                    ? Resources.PleaseEnterValidDataCollectorId
                    : null;
            }
        }

        /// <summary>
        /// Binding validation checks only LocationId, where Guid.Empty yields the InvalidLocationId
        /// message; every other column is reported valid.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                return columnName == nameof(this.LocationId) &&
                       this.LocationId == Guid.Empty
                    ? string.Format(Resources.InvalidLocationId)
                    : null;
            }
        }

        string IDataErrorInfo.Error
        {
            // All validation is field specific, so this member is not used.
            get { return null; }
        }

        public void ReloadAutoLocationId()
        {
            // Does nothing without the LocationId feature; otherwise setting LocationId triggers a
            // rebuild and, if the settings changed, a new lookup.
            if (_autoLocationId.HasValue)
            {
                LocationId = _autoLocationId.Value;
            }
        }
    }
}
