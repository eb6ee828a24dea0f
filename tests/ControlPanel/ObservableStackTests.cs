/*
 * Checks that ObservableStack's change events carry indexes a listener can replay: a plain list
 * that inserts the new item at NewStartingIndex on Add, and removes at OldStartingIndex on
 * anything else, must end up equal to the stack itself.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Agent.ControlPanel.ViewModels;
using Xunit;

namespace Agent.Tests.ControlPanel
{
    public class ObservableStackTests
    {
        [Fact]
        public void A_list_that_follows_the_events_keeps_the_stack_order_top_first()
        {
            var stack = new ObservableStack<string>();
            var view = new List<string>();
            stack.CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                    view.Insert(e.NewStartingIndex, (string)e.NewItems[0]);
                else
                    view.RemoveAt(e.OldStartingIndex);
            };

            stack.Push("a");
            stack.Push("b");
            stack.Push("c");
            stack.Pop();

            // The pushes and the pop are expected to act at index 0, giving c b a and then b a,
            // top first.
            Assert.Equal(new[] { "b", "a" }, view);
            Assert.Equal(stack, view);
        }
    }
}
