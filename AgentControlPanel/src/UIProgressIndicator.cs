/*
 * Shows progress in one window. Start returns a task that queues showing the window on the
 * dispatcher, progress updates are written to the shared view model, and disposing the task queues
 * hiding the window. Every task reuses the same window and view model, so the progress value left
 * by one task remains until the next update.
 */
using Agent.AutoUpdater;
using Agent.ControlPanel.ViewModels;
using Agent.ControlPanel.Views;
using System;
using System.Windows.Threading;

namespace Agent.ControlPanel
{

    public class UIProgressIndicator : IProgressIndicator
    {
        class ProgressingTask : IProgressingTask
        {
            public ProgressingTask(Dispatcher dispatcher, UpdateDownloadWindow window, ProgressViewModel progressVm)
            {
                _dispatcher = dispatcher;
                _window = window;
                _progressVm = progressVm;

                _dispatcher.BeginInvoke(_window.Show);
            }

            /// <summary>
            /// Sets the view model directly on the calling thread rather than through the
            /// dispatcher.
            /// </summary>
            public void UpdateProgress(int percentage)
            {
                _progressVm.Progress = percentage;
            }

            public void Dispose()
            {
                // The flag makes repeated Dispose calls queue only one Hide.
                if (!_disposed)
                {
                    _dispatcher.BeginInvoke(_window.Hide);
                    _disposed = true;
                }
            }

            private readonly Dispatcher _dispatcher;
            private readonly UpdateDownloadWindow _window;
            private readonly ProgressViewModel _progressVm;
            private bool _disposed;
        }

        public UIProgressIndicator(
            Dispatcher dispatcher,
            UpdateDownloadWindow window,
            ProgressViewModel progressVm)
        {
            _dispatcher = dispatcher;
            _window = window;
            _progressVm = progressVm;
        }

        public IProgressingTask Start() => new ProgressingTask(_dispatcher, _window, _progressVm);

        private readonly Dispatcher _dispatcher;
        private readonly UpdateDownloadWindow _window;
        private readonly ProgressViewModel _progressVm;
    }
}
