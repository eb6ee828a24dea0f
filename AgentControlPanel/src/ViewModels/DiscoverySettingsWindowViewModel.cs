/*
 * Edits the IP ranges that a data collector uses for discovery. LoadCurrentSettings must run
 * first: it stores the collector id, fetches the saved ranges as a baseline and builds the
 * editable IpRangesViewModel. Saving compares the edited ranges with that baseline. It sends the
 * differences to the server, deletions first and then additions, and then raises RequestClose.
 * Cancelling only raises RequestClose.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Agent.ControlPanel.Cultures;
using Agent.ControlPanel.Infrastructure;
using Agent.ControlPanel.Services;
using FrontIT.Monads;

namespace Agent.ControlPanel.ViewModels
{
    public class DiscoverySettingsWindowViewModel : ViewModelBase
    {
        private readonly IAgentServerApi _agentServerApi;

        public ICommand SaveCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public event EventHandler RequestClose;

        private IpRangesViewModel _ipRangesViewModel;
        public IpRangesViewModel IpRangesViewModel
        {
            get => _ipRangesViewModel;
            private set
            {
                if (_ipRangesViewModel == value)
                    return;
                _ipRangesViewModel = value;
                OnPropertyChanged(nameof(IpRangesViewModel));
            }
        }

        private Guid _dataCollectorId;
        /// <summary>
        /// Holds the ranges as they were loaded and is the baseline for the diff on save. It stays
        /// null until LoadCurrentSettings has run.
        /// </summary>
        private IpRangeRendition[] _originalIpRanges;

        public DiscoverySettingsWindowViewModel(Dispatcher dispatcher, IAgentServerApi agentServerApi)
            : base(dispatcher)
        {
            _agentServerApi = agentServerApi;
            SaveCommand = new AwaitableDelegateCommand(UpdateIpRanges);
            CancelCommand = new DelegateCommand(CancelChanges);
        }

        private void CancelChanges()
        {
            OnRequestClose();
        }

        private async Task UpdateIpRanges()
        {
            try
            {
                var newIpRanges = IpRangesViewModel.IpRanges
                    .Select(x => new IpRangeRendition
                    {
                        RangeFrom = x.From,
                        RangeTo = x.To,
                    })
                    .ToArray();

                // The diff relies on IpRangeRendition's equality. For example, an original list
                // {A, B} edited to {B, C} deletes A, adds C and sends nothing for B.
                var toBeDeletedIpRanges = _originalIpRanges
                    .Where(ipRange => !newIpRanges.Contains(ipRange))
                    .ToArray();

                var toBeAddedIpRanges = newIpRanges
                    .Where(ipRange => !_originalIpRanges.Contains(ipRange))
                    .ToArray();

                // Each server call is awaited in turn. If one fails, the remaining calls are
                // skipped, the calls already made stay applied, and the window stays open and
                // shows the error.
                foreach (var ipRange in toBeDeletedIpRanges)
                {
                    await _agentServerApi.DeleteIpRange(_dataCollectorId, ipRange.RangeFrom, ipRange.RangeTo).PreserveStackTrace();
                }
                foreach (var ipRange in toBeAddedIpRanges)
                {
                    await _agentServerApi.SaveIpRange(_dataCollectorId, ipRange.RangeFrom, ipRange.RangeTo).PreserveStackTrace();
                }

                OnRequestClose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void OnRequestClose()
        {
            RequestClose?.Invoke(this, new EventArgs());
        }

        public async Task LoadCurrentSettings(Guid dataCollectorId)
        {
            _dataCollectorId = dataCollectorId;
            var response = await _agentServerApi.GetIpRanges(dataCollectorId);
            // With the empty fallback as the baseline, every range shown in the editor counts as
            // new on save.
            _originalIpRanges = response.Resolve(new IpRangeRendition[0]);
            // The host's own subnet ranges are used as the editor's starting list when the
            // response gives no saved ranges.
            var ipRangesRenditions = response.Resolve(GetHostIpRanges().ToArray());
            IpRangesViewModel = new IpRangesViewModel(Dispatcher, ipRangesRenditions);
        }

        /// <summary>
        /// Builds one range for each local IPv4 address. Each range comes from GetSubnetIpsRange,
        /// given the two parts of that address's tuple.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<IpRangeRendition> GetHostIpRanges()
        {
            return IPAddressHelpers
                .GetAllLocalIp4Addresses()
                .Select(x => IPAddressHelpers.GetSubnetIpsRange(x.Item1, x.Item2))
                .Select(x => new IpRangeRendition
                {
                    RangeFrom = x.Item1,
                    RangeTo = x.Item2,
                });
        }
    }
}
