/*
 * Extension methods that make changes to a collection or an ObservableStack on a dispatcher's
 * thread. Every method except PopDispatched queues its change with BeginInvoke and returns at
 * once, so the change happens later. PopDispatched uses Invoke instead and blocks until the pop
 * has run, because it has to return the popped item.
 */
using System.Collections.Generic;
using System.Windows.Threading;

namespace Agent.ControlPanel.ViewModels
{
    public static class CollectionExtensions
    {
        public static void AddRangeDispatched<T>(this ICollection<T> items, Dispatcher dispatcher, IEnumerable<T> list)
        {
            // The null check runs on the caller's thread before anything is queued, so a null list
            // fails here rather than inside the queued action.
            if (list == null) throw new System.ArgumentNullException("list");
            dispatcher.BeginInvoke(new System.Action(() =>
            {
                // The list is enumerated only when the queued action runs on the dispatcher
                // thread, so a lazy sequence is evaluated there and at that later time.
                foreach (var item in list)
                {
                    items.Add(item);
                }
            }));
        }

        public static void AddDispatched<T>(this ICollection<T> items, Dispatcher dispatcher, T item)
        {
            dispatcher.BeginInvoke(new System.Action(() => items.Add(item)));
        }
        public static void RemoveDispatched<T>(this ICollection<T> items, Dispatcher dispatcher, T item)
        {
            dispatcher.BeginInvoke(new System.Action(() => items.Remove(item)));
        }
        public static void PushDispatched<T>(this ObservableStack<T> items, Dispatcher dispatcher, T item)
        {
            dispatcher.BeginInvoke(new System.Action(() => items.Push(item)));
        }
        public static T PopDispatched<T>(this ObservableStack<T> items, Dispatcher dispatcher)
        {
            T item = default(T);
            // The lambda assigns the captured local, and Invoke returns only after the pop has
            // run, so the local already holds the popped item when it is returned.
            dispatcher.Invoke(new System.Action(() => item = items.Pop()));
            return item;
        }
    }
}
