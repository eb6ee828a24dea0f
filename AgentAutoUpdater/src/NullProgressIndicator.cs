/*
 * Do-nothing progress indicator: each Start returns a new task that ignores progress updates and
 * disposal.
 */
namespace Agent.AutoUpdater
{
    public class NullProgressIndicator : IProgressIndicator
    {
        public IProgressingTask Start()
        {
            return new NullProgressingTask();
        }

        /// <summary>
        /// Private, so callers only ever see it as an IProgressingTask.
        /// </summary>
        private class NullProgressingTask : IProgressingTask
        {
            public void Dispose()
            { }

            public void UpdateProgress(int percentage)
            { }
        }
    }
}
