using System;
using System.Threading.Tasks;
using System.Windows;
using Agent.Data.Remote;

namespace Agent.ControlPanel.Views
{
    /// <summary>
    /// The readings log of one poll result: the agent's events of that poll, read when the window
    /// loads.
    /// </summary>
    public partial class ReaderLogWindow : Window
    {
        private readonly IPollingWrapper _pollingWrapper;
        private readonly long _printerPollId;

        public ReaderLogWindow(IPollingWrapper pollingWrapper, long printerPollId, DateTime meterTime)
        {
            _pollingWrapper = pollingWrapper;
            _printerPollId = printerPollId;
            InitializeComponent();
            Title = "Readings log - " + meterTime;
        }

        private async void WindowLoaded(object sender, RoutedEventArgs e)
        {
            events.ItemsSource = await Task.Run(() => _pollingWrapper.GetEventsFor(_printerPollId));
        }
    }
}
