using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Agent.ControlPanel.ViewModels
{
    /// <summary>
    /// Creates a variable type stack that supports firing of change notification events.
    /// For example, WPF controls that are bound to a
    /// ObservableStack object through a OneWay or TwoWay binding will update themselves when
    /// items are added/removed from the list.
    /// </summary>
    public class ObservableStack<T> :
        Stack<T>,
        INotifyPropertyChanged,
        INotifyCollectionChanged
    {
        #region Constructors

        /// <summary>
        /// Constructs an empty ObservableStack.
        /// </summary>
        public ObservableStack()
            : base()
        {

        }

        /// <summary>
        /// Constructs a ObservableStack containing the values passed in the IEnumerable collection.
        /// The values are pushed into the stack's internal collection in the same order that
        /// they are retrieved from the IEnumerable collection.
        /// </summary>
        /// <param name="collection">A collection of values to place
        /// into the ObservableStack.</param>
        public ObservableStack(IEnumerable<T> collection)
            : base(collection)
        {
            
        }

        /// <summary>
        /// Constructs a ObservableStack containing the values passed in the List collection.
        /// The values are pushed into the stack's internal collection in the same order that
        /// they are retrieved from the List collection.
        /// </summary>
        /// <param name="list">A list of values to place
        /// into the ObservableStack.</param>
        public ObservableStack(List<T> list)
            : base(list)
        {
            
        }
        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised when an item is added or removed.
        /// </summary>
        public virtual event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Protected, so only derived classes subscribe to it directly. Bindings subscribe through
        /// the explicit INotifyPropertyChanged implementation below.
        /// </summary>
        protected virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Declared with new, not override. Calls made through a Stack&lt;T&gt; reference reach the
        /// base methods and raise no events.
        /// </summary>
        public new virtual void Clear()
        {
            base.Clear();
            // Reset tells bound views to re-read the whole stack, since a clear has no single item
            // to report.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Pops the first item off the list and returns an object of type T.
        /// </summary>
        /// <returns>An object of type T that was popped off the 
        /// ObservableStack as a result of this method call.</returns>
        public new virtual T Pop()
        {
            // The base Pop throws on an empty stack before any event is raised. The top is index 0,
            // the first item enumerated.
            T ret = base.Pop();
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Remove, ret, 0));
            return ret;
        }

        /// <summary>
        /// Pushes an object of type T at the beginning of the ObservableStack.
        /// </summary>
        /// <param name="item">An object of type T that will be inserted at the beginning
        /// of the stack.</param>
        public new virtual void Push(T item)
        {
            base.Push(item);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Add, item, 0));
        }

        /// <summary>
        /// Raises the CollectionChanged event with the provided
        /// arguments.
        /// </summary>
        /// <param name="e">Arguments of the event being raised.</param>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            this.RaiseCollectionChanged(e);
        }

        /// <summary>
        /// Raises the PropertyChanged event with the provided
        /// arguments.
        /// </summary>
        /// <param name="e">Arguments of the event being raised.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(e);
        }

        /// <summary>
        /// Raises the CollectionChanged event.
        /// </summary>
        /// <param name="e">Arguments of the event being raised.</param>
        private void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The null-conditional reads the event once, so a handler removed between the check
            // and the call causes no null reference.
            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="e">Arguments of the event being raised.</param>
        private void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
        #endregion Events

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Interface subscriptions land on the protected event, so bindings receive whatever
        /// derived classes raise through OnPropertyChanged.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { PropertyChanged += value; }
            remove { PropertyChanged -= value; }
        }
        #endregion INotifyPropertyChanged Members
    }
}
