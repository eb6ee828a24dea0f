using System.Windows;

namespace Agent.ControlPanel.Views
{
    /// <summary>
    /// A message with one OK button, which closes it.
    /// </summary>
    public partial class ErrorMessageBox : Window
    {
        public ErrorMessageBox(string text, string title)
        {
            InitializeComponent();
            Title = title;
            message.Text = text;
        }
    }
}
