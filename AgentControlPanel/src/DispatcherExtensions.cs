/*
 * Lets method groups such as a window's Show be queued on a dispatcher.
 */
using System;
using System.Windows.Threading;

namespace Agent.ControlPanel
{
    public static class DispatcherExtensions
    {
        public static void BeginInvoke(this Dispatcher dispatcher, Action action)
        {
            dispatcher.BeginInvoke(action);
        }
    }
}
