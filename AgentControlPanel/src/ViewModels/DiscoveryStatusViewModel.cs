/*
 * Holds the agent's discovery status for binding: whether a run is in progress, when the next run
 * is due, a progress value and the address being worked on. Refresh reads a status snapshot from
 * the wrapper given at construction and pushes two of its values through the property setters.
 * Each setter stores a new value and raises a change notification only when the value differs.
 * Repeated refreshes with unchanged status therefore raise no events.
 */
using System;
using System.Windows.Threading;
using Agent.Data.Remote;

namespace Agent.ControlPanel.ViewModels
{
    public class DiscoveryStatusViewModel : ViewModelBase
    {
        private readonly IDiscoveryWrapper _discoveryStatus;
        private bool _isDiscoveryRunning;
        private DateTime? _nextDiscoveryAt;
        private decimal _progress;
        private string _currentIpAddress;

        public DiscoveryStatusViewModel(Dispatcher dispatcher, IDiscoveryWrapper discoveryStatus) : base(dispatcher)
        {
            _discoveryStatus = discoveryStatus;
        }

        public bool IsDiscoveryRunning
        {
            get { return _isDiscoveryRunning; }
            set
            {
                if (_isDiscoveryRunning == value)
                {
                    return;
                }

                _isDiscoveryRunning = value;
                OnPropertyChanged("IsDiscoveryRunning");
            }
        }

        public DateTime? NextDiscoveryAt
        {
            get { return _nextDiscoveryAt; }
            set
            {
                // This is a lifted comparison on DateTime?: two nulls count as equal, and a null
                // against a time counts as a change.
                if (_nextDiscoveryAt == value)
                {
                    return;
                }

                _nextDiscoveryAt = value;
                OnPropertyChanged("NextDiscoveryAt");
            }
        }

        public decimal Progress
        {
            get { return _progress; }
            set
            {
                if (_progress == value)
                {
                    return;
                }

                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public string CurrentIpAddress
        {
            get { return _currentIpAddress; }
            set
            {
                if (_currentIpAddress == value)
                {
                    return;
                }

                _currentIpAddress = value;
                OnPropertyChanged("CurrentIpAddress");
            }
        }

        public void Refresh()
        {
            // One call is made per refresh, and IsRunning and NextRunAt are both read from this
            // same returned snapshot.
            var discoveryStatus = _discoveryStatus.GetDiscoveryStatus();
            IsDiscoveryRunning = discoveryStatus.IsRunning;
            NextDiscoveryAt = discoveryStatus.NextRunAt;
        }
    }
}
