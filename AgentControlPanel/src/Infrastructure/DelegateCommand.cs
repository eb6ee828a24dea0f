using System;
using System.Windows.Input;

namespace Agent.ControlPanel.Infrastructure
{
    /// <summary>
    /// Command that runs an action and can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException(nameof(executeMethod));
            }

            _executeMethod = executeMethod;
        }

        /// <summary>
        /// Handlers are held by the CommandManager, which raises them on every requery.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The parameter is ignored.
        /// </summary>
        public void Execute(object parameter)
        {
            _executeMethod();
        }
    }
}
