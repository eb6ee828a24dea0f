/*
 * Base for view models that raises PropertyChanged only on the thread owning the given Dispatcher.
 * A call from that thread fires the event at once. A call from any other thread is queued with
 * BeginInvoke and returns before any handler runs.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using Agent.ControlPanel.Annotations;

namespace Agent.ControlPanel.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        protected readonly Dispatcher Dispatcher;
        
        public event PropertyChangedEventHandler PropertyChanged;

        public ViewModelBase(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (Dispatcher.Thread == Thread.CurrentThread)
            {
                OnPropertyChangedInternal(propertyName);
            }
            else
            {
                // The event runs later at DataBind priority, so the property may have changed
                // again by the time handlers read it.
                Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Action(() => OnPropertyChangedInternal(propertyName)));
            }
        }

        private void OnPropertyChangedInternal(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void PropertyChangedCompleted(string propertyName)
        {
            
        }
    }
}
