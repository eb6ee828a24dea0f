using System.Windows;
using Agent.ControlPanel.ViewModels.ConfigurationWizards;

namespace Agent.ControlPanel.Views
{
    /// <summary>
    /// Shows the first-time setup; closing the window cancels it.
    /// </summary>
    public partial class SetupWindow : Window
    {
        public SetupWindow(FirstTimeSetupViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            Closed += (sender, args) => viewModel.CancelSetup();
        }
    }
}
