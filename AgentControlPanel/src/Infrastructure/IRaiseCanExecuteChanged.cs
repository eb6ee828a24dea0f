namespace Agent.ControlPanel.Infrastructure
{
    /// <summary>
    /// Lets callers refresh command enablement without depending on WPF directly.
    /// </summary>
    public interface IRaiseCanExecuteChanged
    {
        /// <summary>
        /// Same as calling CommandManager.InvalidateRequerySuggested().
        /// But doesn't hard reference the CommandManager from the entire application.
        /// </summary>
        void RaiseCanExecuteChanged();

    }
}
