/*
 * View models for one address range and for an editor over it. GetEditor gives an editor copy of a
 * range that remembers the item it came from, so edits stay off the original until committed. The
 * editor is checked by attribute validation plus an order rule. CommitChanges then either adds a
 * new range to a collection or writes the addresses back onto the original.
 */
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Windows.Threading;
using Agent.ControlPanel.Observable;
using FrontIT.Monads;

namespace Agent.ControlPanel.ViewModels
{
    public class IpRangeViewModel : ValidatingViewModelBase
    {
        private IPAddress _from;
        private IPAddress _to;

        public IpRangeViewModel(Dispatcher dispatcher, IPAddress from, IPAddress to) : base(dispatcher)
        {
            _from = from;
            _to = to;
        }

        [Required(ErrorMessage = "ValidIpAddressIsRequired")]
        [IPAddress(ErrorMessage = "ValidIpAddressIsRequired")]
        public IPAddress From
        {
            get { return _from; }
            set
            {
                // Static object.Equals compares IPAddress by value and accepts null on either
                // side, so setting an equal address or null twice raises nothing.
                if (Equals(value, _from))
                {
                    return;
                }

                _from = value;
                OnPropertyChanged("From");
            }
        }

        [Required(ErrorMessage = "ValidIpAddressIsRequired")]
        [IPAddress(ErrorMessage = "ValidIpAddressIsRequired")]
        public IPAddress To
        {
            get { return _to; }
            set
            {
                if (Equals(value, _to))
                {
                    return;
                }

                _to = value;
                OnPropertyChanged("To");
            }
        }

        public IpRangeEditorViewModel GetEditor()
        {
            return new IpRangeEditorViewModel(Dispatcher, this);
        }
    }

    public class IpRangeEditorViewModel : IpRangeViewModel
    {
        private readonly IpRangeViewModel _originalItem;

        public bool IsEditing
        {
            get { return _originalItem != null; }
        }

        public IpRangeEditorViewModel(Dispatcher dispatcher, IpRangeViewModel originalItem = null)
            : base(dispatcher, originalItem == null ? null : originalItem.From, originalItem == null ? null : originalItem.To)
        {
            _originalItem = originalItem;
        }

        protected override bool Validate()
        {
            var isValid = base.Validate();
            return From != null && To != null && From.IsLessOrEqualThan(To) && isValid;
        }

        public Maybe<IpRangeViewModel> CommitChanges(ExtendedObservableCollection<IpRangeViewModel> ipRanges)
        {
            if (!Validate())
            {
                return Maybe.None<IpRangeViewModel>();
            }

            if (_originalItem == null)
            {
                // create new one
                var viewModel = new IpRangeViewModel(Dispatcher, From, To);

                ipRanges.AddDispatched(Dispatcher, viewModel);

                return viewModel.ToMaybe();
            }

            // Goes through the original's setters, so bindings on the listed item update. The
            // original is already in the collection and is not added again.
            _originalItem.From = From;
            _originalItem.To = To;

            return _originalItem.ToMaybe();
        }
    }
}
