using System.Windows;
using Agent.ControlPanel.ViewModels;

namespace Agent.ControlPanel.Views
{
    /// <summary>
    /// Edits the IP ranges the location scans; closes when the view model asks.
    /// </summary>
    public partial class DiscoverySettingsWindow : Window
    {
        public DiscoverySettingsWindow(DiscoverySettingsWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.RequestClose += (sender, args) => Close();
        }
    }
}
