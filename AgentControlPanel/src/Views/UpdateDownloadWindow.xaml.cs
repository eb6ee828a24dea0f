using System.Windows;
using Agent.ControlPanel.ViewModels;

namespace Agent.ControlPanel.Views
{
    /// <summary>
    /// Shows the download progress of an update; UIProgressIndicator shows and hides it.
    /// </summary>
    public partial class UpdateDownloadWindow : Window
    {
        public UpdateDownloadWindow(ProgressViewModel progress)
        {
            InitializeComponent();
            DataContext = progress;
        }
    }
}
