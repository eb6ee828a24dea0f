/*
 * Manages the editable list of address ranges. The list is filled from the given renditions, and
 * three commands add, save and remove ranges. Selecting a range puts an editor copy of it in
 * CurrentlyEditedIpRange, and Add replaces that with an empty editor. Save commits the editor and
 * then selects the result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Agent.ControlPanel.Cultures;
using Agent.ControlPanel.Infrastructure;
using Agent.ControlPanel.Observable;
using Agent.ControlPanel.Services;
using FrontIT.Monads;

namespace Agent.ControlPanel.ViewModels
{
    public class IpRangesViewModel : ValidatingViewModelBase
    {
        private IpRangeViewModel _selectedIpRange;
        private IpRangeEditorViewModel _currentlyEditedIpRange;

        public ICommand AddNewIpRange { get; private set; }
        public ICommand SaveIpRange { get; private set; }
        public ICommand RemoveIpRange { get; private set; }

        public ExtendedObservableCollection<IpRangeViewModel> IpRanges
        {
            get { return _ipRanges; }
        }

        readonly ExtendedObservableCollection<IpRangeViewModel> _ipRanges =
            new ExtendedObservableCollection<IpRangeViewModel>();

        public IpRangesViewModel(Dispatcher dispatcher, IEnumerable<IpRangeRendition> ipRanges)
            : base(dispatcher)
        {
            AddNewIpRange = new DelegateCommand(CreateIpRange);
            SaveIpRange = new DelegateCommand(SaveSelectedIpRange);
            RemoveIpRange = new DelegateCommand(RemoveSelectedIpRange);

            _ipRanges.AddRangeDispatched(Dispatcher, ipRanges.Select(x => new IpRangeViewModel(Dispatcher, x.RangeFrom, x.RangeTo)));
        }

        public IpRangeViewModel SelectedIpRange
        {
            get { return _selectedIpRange; }
            set
            {
                if (ReferenceEquals(_selectedIpRange, value))
                {
                    return;
                }

                _selectedIpRange = value;

                // Clearing the selection leaves the current editor in place; only a non-null
                // selection replaces it with a fresh copy.
                if (value != null)
                {
                    CurrentlyEditedIpRange = value.GetEditor();
                }

                OnPropertyChanged("SelectedIpRange");
            }
        }
        
        public IpRangeEditorViewModel CurrentlyEditedIpRange
        {
            get { return _currentlyEditedIpRange; }
            set
            {
                if (ReferenceEquals(_currentlyEditedIpRange, value))
                {
                    return;
                }

                _currentlyEditedIpRange = value;

                OnPropertyChanged("CurrentlyEditedIpRange");
            }
        }
        
        private void CreateIpRange()
        {
            // A new editor has no original, so committing it adds a range instead of editing one.
            CurrentlyEditedIpRange = new IpRangeEditorViewModel(Dispatcher);
        }

        private void SaveSelectedIpRange()
        {
            // With no range selected or created there is nothing to save. CommitChanges returns
            // None when validation fails. The selection then stays as it was and the editor keeps
            // its input.
            if (CurrentlyEditedIpRange == null)
            {
                return;
            }
            var result = CurrentlyEditedIpRange.CommitChanges(IpRanges);
            if (result.HasValue)
            {
                // For a newly created range this selects the new item, which swaps in an editor of
                // it, so a second Save edits that range instead of adding a copy. For an edited
                // range that is already selected, the reference check keeps the same editor.
                SelectedIpRange = result.Resolve(null);
            }
        }

        private void RemoveSelectedIpRange()
        {
            var result = MessageBox.Show(Resources.DeleteIpRangeAreYouSure, Resources.DeleteIpRangeTitle, MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                // Removal happens before the selection is cleared, because clearing drops the only
                // reference to the item being removed. Nothing changes when the dialog is answered
                // No.
                IpRanges.Remove(SelectedIpRange);
                SelectedIpRange = null;
                // The removed range's editor goes too, so a later Save cannot bring it back.
                CurrentlyEditedIpRange = null;
            }
        }
    }
}
