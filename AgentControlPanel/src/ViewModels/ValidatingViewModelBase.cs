/*
 * Base view model that reports validation errors through IDataErrorInfo, so WPF bindings can read
 * a message per property and one for the whole object. Each member passes the call to a
 * ValidationState built for this instance with the OnPropertyChanged method.
 */
using System.ComponentModel;
using System.Windows.Threading;

namespace Agent.ControlPanel.ViewModels
{
    public class ValidatingViewModelBase : ViewModelBase, IDataErrorInfo
    {
        private readonly ValidationState<ValidatingViewModelBase> _validationState;

        public ValidatingViewModelBase(Dispatcher dispatcher)
            : base(dispatcher)
        {
            _validationState = new ValidationState<ValidatingViewModelBase>(this, OnPropertyChanged);
        }

        public string this[string columnName]
        {
            get { return _validationState[columnName]; }
        }

        public string Error
        {
            get { return _validationState.Error; }
        }

        protected virtual bool Validate()
        {
            return _validationState.Validate();
        }

        public bool IsValid
        {
            get { return _validationState.IsValid; }
        }
    }
}
