using System.Threading.Tasks;
using System.Windows.Input;

namespace Agent.ControlPanel.Infrastructure
{
    /// <summary>
    /// Contravariant in T, so a command over a base type can stand in for one over a derived type.
    /// </summary>
    public interface IAsyncCommand<in T> : IRaiseCanExecuteChanged
    {
        /// <summary>
        /// Execute the command asynchronous.
        /// Can only be called from UI Thread.
        /// Throws invalid operation exception when another invokation is already running.
        /// Usually awaited in command method, but still asynchronous due to <see cref="IsExecuting"/> is set in command before async method is executed.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        Task ExecuteAsync(T obj);

        /// <summary>
        /// Can execute is forwarded to item passed in constructor.
        /// Command is by default disabled when going into executing state.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        bool CanExecute(object obj);

        /// <summary>
        /// Plain ICommand view for XAML bindings.
        /// </summary>
        ICommand Command { get; }

    }
}
