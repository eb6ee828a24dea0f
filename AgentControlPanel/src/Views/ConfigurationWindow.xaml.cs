using System.Windows;
using Agent.ControlPanel.ViewModels;

namespace Agent.ControlPanel.Views
{
    /// <summary>
    /// Edits the agent settings; closes once the view model has saved them.
    /// </summary>
    public partial class ConfigurationWindow : Window
    {
        public ConfigurationWindow(ConfigurationViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            viewModel.RequestClose += (sender, args) => Close();
        }
    }
}
