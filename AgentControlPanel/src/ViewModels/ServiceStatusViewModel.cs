/*
 * Holds the agent's polling, reporting and discovery status as bindable properties for the control
 * panel. ShowStatus applies a full snapshot of polling and reporting state, and the callback
 * methods apply changes as the agent reports them. Every setter raises a change notification only
 * when the value changes, and every time becomes display text through FormatDate, which maps
 * missing or sentinel times to NA or Never. Reporting and discovery each have a start call that
 * sets the busy flag and an end call that clears it and fills in the times.
 */
using System;
using System.ServiceModel;
using System.Windows.Threading;
using Agent.ControlPanel.Cultures;
using Agent.Data.Remote;

namespace Agent.ControlPanel.ViewModels
{
    /// <summary>
    /// Reentrant concurrency lets WCF deliver these callbacks to this instance while a call made
    /// from it is still outstanding.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class ServiceStatusViewModel : ViewModelBase,
        IAgentStatusCallback,
        IReportSendingCallback,
        IDiscoveryStatusCallback
    {
        public ServiceStatusViewModel(Dispatcher dispatcher) : base(dispatcher)
        {
        }

        private bool _isDiscovering;
        public bool IsDiscovering
        {
            get { return _isDiscovering; }
            set
            {
                // Returning early on an equal value keeps bound views from being refreshed
                // needlessly; every setter below repeats this pattern, and the string properties
                // compare by content with ==.
                if (value.Equals(_isDiscovering)) return;
                _isDiscovering = value;
                OnPropertyChanged("IsDiscovering");
            }
        }

        private int _discoveredDevices;
        public int DiscoveredDevices
        {
            get { return _discoveredDevices; }
            set
            {
                if (value == _discoveredDevices) return;
                _discoveredDevices = value;
                OnPropertyChanged("DiscoveredDevices");
            }
        }

        private string _previousDiscoveryAt;
        public string PreviousDiscoveryAt
        {
            get { return _previousDiscoveryAt; }
            set
            {
                if (value == _previousDiscoveryAt) return;
                _previousDiscoveryAt = value;
                OnPropertyChanged("PreviousDiscoveryAt");
            }
        }

        private string _nextDiscoveryAt;
        public string NextDiscoveryAt
        {
            get { return _nextDiscoveryAt; }
            set
            {
                if (value == _nextDiscoveryAt) return;
                _nextDiscoveryAt = value;
                OnPropertyChanged("NextDiscoveryAt");
            }
        }

        private bool _isReporting;
        public bool IsReporting
        {
            get { return _isReporting; }
            set
            {
                if (value.Equals(_isReporting)) return;
                _isReporting = value;
                OnPropertyChanged("IsReporting");
            }
        }

        private bool _isPreviousReportSuccessful;
        public bool IsPreviousReportSuccessful
        {
            get { return _isPreviousReportSuccessful; }
            set
            {
                if (value.Equals(_isPreviousReportSuccessful)) return;
                _isPreviousReportSuccessful = value;
                OnPropertyChanged("IsPreviousReportSuccessful");
            }
        }

        private string _previousReportAt;
        public string PreviousReportAt
        {
            get { return _previousReportAt; }
            set
            {
                if (value == _previousReportAt) return;
                _previousReportAt = value;
                OnPropertyChanged("PreviousReportAt");
            }
        }

        private string _nextReportAt;
        public string NextReportAt
        {
            get { return _nextReportAt; }
            set
            {
                if (value == _nextReportAt) return;
                _nextReportAt = value;
                OnPropertyChanged("NextReportAt");
            }
        }

        private bool _isPolling;
        public bool IsPolling
        {
            get { return _isPolling; }
            set
            {
                if (value.Equals(_isPolling)) return;
                _isPolling = value;
                OnPropertyChanged("IsPolling");
            }
        }

        private string _previousPollingAt;
        public string PreviousPollingAt
        {
            get { return _previousPollingAt; }
            set
            {
                if (value == _previousPollingAt) return;
                _previousPollingAt = value;
                OnPropertyChanged("PreviousPollingAt");
            }
        }

        private string _nextPollingAt;
        public string NextPollingAt
        {
            get { return _nextPollingAt; }
            set
            {
                if (value == _nextPollingAt) return;
                _nextPollingAt = value;
                OnPropertyChanged("NextPollingAt");
            }
        }

        private string _pollingStatus;
        public string PollingStatus
        {
            get { return _pollingStatus; }
            set
            {
                if (value == _pollingStatus) return;
                _pollingStatus = value;
                OnPropertyChanged("PollingStatus");
            }
        }

        /// <summary>
        /// A null time and DateTime.MinValue both give NA, DateTime.MaxValue gives Never, and any
        /// other time is formatted with the Resources.FullDateTimeFormat pattern.
        /// </summary>
        private string FormatDate(DateTime? value)
        {
            if (value != null)
                if (value == DateTime.MaxValue) return Resources.Never;
                else if (value != DateTime.MinValue) return value.Value.ToString(Resources.FullDateTimeFormat);

            return Resources.NA;
        }

        public void ReportSent(DateTime sentAt, bool isSuccessfull, DateTime nextReportAt)
        {
            // Clearing the busy flag ends the reporting state that StartedSendingReport began.
            IsReporting = false;
            PreviousReportAt = FormatDate(sentAt);
            NextReportAt = FormatDate(nextReportAt);
            IsPreviousReportSuccessful = isSuccessfull;
        }

        /// <summary>
        /// Only sets the busy flag; the previous and next report times stay as they were until
        /// ReportSent.
        /// </summary>
        public void StartedSendingReport()
        {
            IsReporting = true;
        }

        /// <summary>
        /// Shows the polling and reporting state read from the agent. A report time that is not
        /// known shows as NA, a next report that is not scheduled as Never.
        /// </summary>
        public void ShowStatus(PeriodicalTaskStatus polling, ReportingStatus reporting)
        {
            // Polling values are applied on every call, unlike reporting, which takes one of two
            // paths.
            IsPolling = polling.IsRunning;
            PollingStatus = polling.Status;
            PreviousPollingAt = FormatDate(polling.PreviousRunAt);
            NextPollingAt = FormatDate(polling.NextRunAt);
            // While a report is being sent, only IsReporting is set, so the previous report time,
            // next report time and success flag keep their earlier values.
            if (reporting.IsBusy)
            {
                StartedSendingReport();
            }
            else
            {
                // Missing times are replaced by the sentinels FormatDate knows: a null
                // LastReportAt becomes MinValue and shows NA, and a null NextAt becomes MaxValue
                // and shows Never.
                ReportSent(reporting.LastReportAt ?? DateTime.MinValue, reporting.PreviousReportSuccess, reporting.NextAt ?? DateTime.MaxValue);
            }
        }

        // Discovery status callback implementation
        public void DiscoveryStarted(DateTime startedAt)
        {
            // The start time is shown as the previous discovery as soon as a run begins, while
            // NextDiscoveryAt keeps its old value until DiscoveryEnded.
            IsDiscovering = true;
            PreviousDiscoveryAt = FormatDate(startedAt);
        }

        /// <summary>
        /// The start time becomes PreviousDiscoveryAt and nextDiscoveryAt NextDiscoveryAt, formatted
        /// like the report times.
        /// </summary>
        public void DiscoveryEnded(DateTime nextDiscoveryAt, int discoveredDevices)
        {
            // PreviousDiscoveryAt is not touched here, so it keeps the start time set by
            // DiscoveryStarted.
            IsDiscovering = false;
            NextDiscoveryAt = FormatDate(nextDiscoveryAt);
            DiscoveredDevices = discoveredDevices;
        }

        /// <summary>
        /// Updates the device count during a discovery without changing IsDiscovering;
        /// DiscoveryEnded later sets the final count.
        /// </summary>
        public void DiscoveryProgress(int discoveredDevices)
        {
            DiscoveredDevices = discoveredDevices;
        }
    }
}
