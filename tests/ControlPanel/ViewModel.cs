using System;
using System.Linq;

namespace Agent.Tests.ControlPanel
{
    /// <summary>
    /// Creates the panel's view models, which take a Dispatcher first. The Dispatcher (Mono's
    /// WindowsBase) is reached by name, as the test project does not reference WindowsBase.
    /// </summary>
    internal static class ViewModel
    {
        public static T Create<T>(params object[] arguments)
        {
            var dispatcher = Type.GetType("System.Windows.Threading.Dispatcher, WindowsBase, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", true)
                .GetProperty("CurrentDispatcher")
                .GetValue(null);
            return (T)Activator.CreateInstance(typeof(T), new[] { dispatcher }.Concat(arguments).ToArray());
        }
    }
}
