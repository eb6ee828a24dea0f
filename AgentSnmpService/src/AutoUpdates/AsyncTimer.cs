using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Agent.SnmpService.AutoUpdates
{
    /// <summary>
    /// Runs a job every Interval, the first time one Interval after Start. Runs never overlap: the
    /// next interval begins when a run ends. A failing run is logged and the timer goes on.
    /// </summary>
    public class AsyncTimer
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Func<Task> _job;
        private readonly TimeSpan _stopTimeout;
        private readonly object _lock = new object();
        private CancellationTokenSource _cancellation;
        private Task _loop;

        /// <param name="stopTimeout">How long Stop waits for a running job.</param>
        public AsyncTimer(Func<Task> job, TimeSpan interval, TimeSpan stopTimeout)
        {
            _job = job;
            Interval = interval;
            _stopTimeout = stopTimeout;
        }

        public TimeSpan Interval { get; }

        public bool IsRunning
        {
            get { lock (_lock) return _cancellation != null; }
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_cancellation != null)
                    return;
                _cancellation = new CancellationTokenSource();
                var token = _cancellation.Token;
                _loop = Task.Run(() => Loop(token));
            }
        }

        /// <summary>
        /// No further run starts; waits for a running job to end.
        /// </summary>
        /// <exception cref="TimeoutException">The running job did not end within the stop timeout. The timer
        /// counts as stopped anyway and the job is left to end on its own.</exception>
        public void Stop()
        {
            Task loop;
            lock (_lock)
            {
                if (_cancellation == null)
                    return;
                _cancellation.Cancel();
                _cancellation = null;
                loop = _loop;
            }
            if (!loop.Wait(_stopTimeout))
                throw new TimeoutException($"The running job did not end within {_stopTimeout}");
        }

        private async Task Loop(CancellationToken token)
        {
            while (true)
            {
                try
                {
                    await Task.Delay(Interval, token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                try
                {
                    await _job();
                }
                catch (Exception e)
                {
                    Log.Error("Timer job failed", e);
                }
            }
        }
    }
}
