/*
 * Runs a supplied load function on a task started through Task.Factory.StartNew and publishes its
 * value through the change-notifying Result property. Reload can be awaited; any exception from
 * the load sets Result back to the type's default instead of escaping.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Agent.ControlPanel.ViewModels
{
    public sealed class AsyncLoader<TResult> : ViewModelBase
    {
        private readonly Func<TResult> _loadAction;
        private TResult _result;

        public AsyncLoader(Dispatcher dispatcher, Func<TResult> loadAction)
            : base(dispatcher)
        {
            _loadAction = loadAction;
        }

        public TResult Result
        {
            get { return _result; }
            private set
            {
                // An equal value raises no PropertyChanged, so a reload that returns the same
                // result leaves bound views untouched.
                if( Equals( value, _result ) )
                    return;
                _result = value;
                OnPropertyChanged( nameof(Result) );
            }
        }

        public async Task Reload()
        {
            try
            {
                WhenSuccessfullyLoaded( await Task.Factory.StartNew( _loadAction ).PreserveStackTrace() );
            }
            catch( Exception )
            {
                // A failed load shows as default(TResult), for example null for reference types,
                // replacing any earlier result.
                Result = default(TResult);
            }
        }

        private void WhenSuccessfullyLoaded( TResult result )
        {
            Result = result;
        }
    }
}
