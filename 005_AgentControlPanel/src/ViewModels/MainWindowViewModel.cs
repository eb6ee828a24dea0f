using System.Windows.Threading;

namespace Agent.ControlPanel.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        private bool _isLegacy;
        public bool IsLegacy
        {
            get => _isLegacy;
            // Raises PropertyChanged on every set, even when the value is unchanged.
            set
            {
                _isLegacy = value;
                OnPropertyChanged(nameof(IsLegacy));
            }
        }
        public MainWindowViewModel(Dispatcher dispatcher, bool isLegacy)
            : base(dispatcher)
        {
            IsLegacy = isLegacy;
        }
    }
}
