using System;

namespace Agent.AutoUpdater
{
    public interface IProgressIndicator
    {
        /// <summary>
        /// Starts a new progress-indicating task.
        /// </summary>
        IProgressingTask Start();
    }

    /// <summary>
    /// Disposing ends the task. NullProgressIndicator ignores both calls.
    /// </summary>
    public interface IProgressingTask : IDisposable
    {
        void UpdateProgress(int percentage);
    }
}
