using System.Windows;
using System.Windows.Input;
using Agent.ControlPanel.ViewModels;

namespace Agent.ControlPanel.Views
{
    /// <summary>
    /// The agent's status, its triggers and the discovered printers; the DataContext is a
    /// MainWindowViewModel.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private async void PrinterDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (printers.SelectedItem is PrinterDiscoveryView printer)
            {
                await ((MainWindowViewModel)DataContext).ShowPrinter(printer);
            }
        }
    }
}
