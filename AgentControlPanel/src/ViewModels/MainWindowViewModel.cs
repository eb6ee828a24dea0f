/*
 * Drives the main window from the agent control interface. Each trigger command runs its agent
 * call on the thread pool and then calls Refresh. Refresh loads every page of discovered printers
 * off the UI thread and replaces the Printers collection with them. It then reads the polling and
 * reporting status into Status and refreshes Discovery. ShowPrinter fetches one device's poll
 * result and shows it in a modal dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Agent.ControlPanel.Infrastructure;
using Agent.ControlPanel.Observable;
using Agent.ControlPanel.Views;
using Agent.Data.Remote;
using log4net;

namespace Agent.ControlPanel.ViewModels
{
    /// <summary>
    /// The main window: the agent's status, its triggers and the discovered printers, all read
    /// from the agent by Refresh.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IAgentControlInterface _agentControl;

        private bool _isLegacy;
        public bool IsLegacy
        {
            get => _isLegacy;
            set
            {
                _isLegacy = value;
                OnPropertyChanged(nameof(IsLegacy));
            }
        }

        /// <summary>
        /// configure opens the configuration window.
        /// </summary>
        public MainWindowViewModel(Dispatcher dispatcher, bool isLegacy, IAgentControlInterface agentControl,
            ServiceStatusViewModel status, Func<Task> configure)
            : base(dispatcher)
        {
            IsLegacy = isLegacy;
            _agentControl = agentControl;
            Status = status;
            Discovery = new DiscoveryStatusViewModel(dispatcher, agentControl);
            // CallAgent refreshes the window after each trigger, so every action button also
            // reloads the printers and the status.
            TriggerDiscovery = new AwaitableDelegateCommand(() => CallAgent(agentControl.TriggerDiscovery));
            TriggerPolling = new AwaitableDelegateCommand(() => CallAgent(agentControl.TriggerPolling));
            SendReport = new AwaitableDelegateCommand(() => CallAgent(() => agentControl.TriggerReportSending(false)));
            RefreshStatus = new AwaitableDelegateCommand(Refresh);
            Configure = new AwaitableDelegateCommand(configure);
        }

        public ServiceStatusViewModel Status { get; private set; }

        public DiscoveryStatusViewModel Discovery { get; private set; }

        public ExtendedObservableCollection<PrinterDiscoveryView> Printers { get; } = new ExtendedObservableCollection<PrinterDiscoveryView>();

        public ICommand TriggerDiscovery { get; private set; }

        public ICommand TriggerPolling { get; private set; }

        public ICommand SendReport { get; private set; }

        public ICommand RefreshStatus { get; private set; }

        public ICommand Configure { get; private set; }

        /// <summary>
        /// Reads the printers, then the status. A failure is logged, and what was not read yet
        /// keeps its last value.
        /// </summary>
        public async Task Refresh()
        {
            try
            {
                // LoadPrinters makes one blocking call per page, so it runs on the thread pool.
                // Clear and AddRange come after the await and run on the context that awaited it.
                var printers = await Task.Run(() => LoadPrinters());
                // The list is replaced, not merged. If loading throws, control jumps to the catch
                // before Clear, so the old list stays shown.
                Printers.Clear();
                Printers.AddRange(printers);
                // Both status getters are called before ShowStatus receives their results, and
                // Discovery.Refresh runs only after ShowStatus returns.
                await Task.Run(() =>
                {
                    Status.ShowStatus(_agentControl.GetPollingStatus(), _agentControl.GetReportingStatus());
                    Discovery.Refresh();
                });
            }
            catch (Exception e)
            {
                Log.Warn("Cannot read the agent's status", e);
            }
        }

        /// <summary>
        /// Opens the details of the printer's last poll result.
        /// </summary>
        public async Task ShowPrinter(PrinterDiscoveryView printer)
        {
            // The lookup runs off the UI thread. The device is identified by its IP and the raw
            // bytes of its MAC.
            var pollResult = await Task.Run(() => _agentControl.GetPolledDevice(printer.Ip, printer.Mac.GetAddressBytes()));
            // ShowDialog is modal, so this method completes only after the user closes the dialog.
            new PrinterInfo(_agentControl, pollResult) { Owner = Application.Current.MainWindow }.ShowDialog();
        }

        /// <summary>
        /// A failure reaches the dispatcher, which shows it.
        /// </summary>
        private async Task CallAgent(Action trigger)
        {
            // There is no catch here, so if the trigger throws, Refresh is skipped.
            await Task.Run(trigger);
            await Refresh();
        }

        /// <summary>
        /// Every page of the discovered printers with their last poll results.
        /// </summary>
        private List<PrinterDiscoveryView> LoadPrinters()
        {
            var printers = new List<PrinterDiscoveryView>();
            // Pages are requested from 0 upwards with no fixed limit. For example, with TotalCount
            // 25 and pages of 10 items, the running count after pages 0, 1 and 2 is 10, 20 and 25,
            // so the loop returns after page 2.
            for (var page = 0; ; page++)
            {
                var result = _agentControl.GetDiscoveredDevicesWithPollData(page);
                printers.AddRange(result.Items.Select(x => new PrinterDiscoveryView(x.Printer, x.LastPoll)));
                // The empty-page check ends the loop when the server runs out of items before the
                // accumulated count reaches TotalCount.
                if (result.Items.Count == 0 || printers.Count >= result.TotalCount)
                {
                    return printers;
                }
            }
        }
    }
}
