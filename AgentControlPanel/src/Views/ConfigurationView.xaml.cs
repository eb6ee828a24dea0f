using System.Windows.Controls;

namespace Agent.ControlPanel.Views
{
    /// <summary>
    /// The configuration fields; the DataContext is a ConfigurationViewModel.
    /// </summary>
    public partial class ConfigurationView : UserControl
    {
        public ConfigurationView()
        {
            InitializeComponent();
        }
    }
}
