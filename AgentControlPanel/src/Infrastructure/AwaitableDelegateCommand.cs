using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Agent.ControlPanel.Infrastructure
{
    /// <summary>
    /// Command over an asynchronous method. While the method runs the command cannot execute, so a
    /// bound button is disabled until the task ends.
    /// </summary>
    public class AwaitableDelegateCommand : IAsyncCommand<object>, ICommand
    {
        private readonly Func<Task> _executeMethod;
        private readonly Func<bool> _canExecuteMethod;
        private bool _isExecuting;

        public AwaitableDelegateCommand(Func<Task> executeMethod)
            : this(executeMethod, () => true)
        {
        }

        public AwaitableDelegateCommand(Func<Task> executeMethod, Func<bool> canExecuteMethod)
        {
            if (executeMethod == null)
            {
                throw new ArgumentNullException(nameof(executeMethod));
            }

            if (canExecuteMethod == null)
            {
                throw new ArgumentNullException(nameof(canExecuteMethod));
            }

            _executeMethod = executeMethod;
            _canExecuteMethod = canExecuteMethod;
        }

        public ICommand Command
        {
            get { return this; }
        }

        /// <summary>
        /// Handlers are held by the CommandManager, which raises them on every requery.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// The parameter is ignored. A failure of the method reaches the caller after the command
        /// has left the executing state.
        /// </summary>
        public async Task ExecuteAsync(object obj)
        {
            if (_isExecuting)
            {
                throw new InvalidOperationException("The command is already executing.");
            }

            // Set before the method starts, so the command is disabled at once.
            _isExecuting = true;
            RaiseCanExecuteChanged();
            try
            {
                await _executeMethod();
            }
            finally
            {
                _isExecuting = false;
                RaiseCanExecuteChanged();
            }
        }

        public bool CanExecute(object obj)
        {
            return !_isExecuting && _canExecuteMethod();
        }

        /// <summary>
        /// Starts the method without waiting for it; a failure is rethrown on the dispatcher.
        /// </summary>
        async void ICommand.Execute(object parameter)
        {
            await ExecuteAsync(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
