using System.Windows.Threading;

namespace Agent.ControlPanel.ViewModels
{
    /// <summary>
    /// Progress of a running task, such as an update download, in percent.
    /// </summary>
    public class ProgressViewModel : ViewModelBase
    {
        private int _progress;

        public ProgressViewModel(Dispatcher dispatcher)
            : base(dispatcher)
        {
        }

        /// <summary>
        /// May be set from any thread; the change is raised on the dispatcher.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set
            {
                if (value == _progress)
                {
                    return;
                }

                _progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }
    }
}
