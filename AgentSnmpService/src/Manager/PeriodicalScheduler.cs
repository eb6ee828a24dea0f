/*
 * Runs a subclass's work on a dedicated long-running task, once per scheduled slot, until it is
 * stopped. Each pass asks the configuration for the next run time based on the last successful
 * run, sleeps in one-second steps until that time, retries TryStart every five seconds while it
 * refuses, then calls DoWork. Stop cancels the token and waits for the loop to exit, ForceNow
 * pulls the next run to the present, and GetStatus reports the fields the loop updates. Subclasses
 * supply the log, the start check, the work, the end-of-pass hook and the status text shown while
 * a run is in progress.
 */
using System;
using System.Threading;
using Server.Data.Dto;
using Agent.Data.Remote;
using Agent.Infrastructure;
using Agent.Data.CollectedData;
using log4net;
using System.Threading.Tasks;
using Agent.SnmpService.Manager.Profiler;
using System.Net.NetworkInformation;
using Agent.Data.Helpers;
using System.Net.Sockets;

namespace Agent.SnmpService.Manager
{
    public abstract class PeriodicalScheduler : IPeriodicalScheduler, IDisposable
    {
        private Task _task;
        private CancellationTokenSource _cancellation;
        /// <summary>
        /// This is set only after DoWork returns without throwing, so a failed run does not move
        /// the base the next run time is computed from.
        /// </summary>
        private DateTime? _mostRecentRun;
        private DateTime? _nextRun;
        /// <summary>
        /// True only between the start of DoWork and the end of the pass; GetStatus reads it from
        /// other threads.
        /// </summary>
        private bool _working = false;

        protected abstract ILog Log { get; }

        private readonly IConfigurationBase _configuration;

        protected PeriodicalScheduler(IConfigurationBase configuration)
        {
            _configuration = configuration;
        }

        protected abstract bool TryStart();
        protected abstract void DoWork(CancellationToken token);
        protected abstract void OnScanFinished();
        protected abstract string GetStatusDescription();

        public void Start()
        {
            // Calling Start again stops the existing loop first, so only one loop runs at a time.
            if (_task != null)
            {
                Stop();
            }

            _cancellation = new CancellationTokenSource();
            // LongRunning gives the loop its own thread, since the loop spends most of its time
            // blocked in Thread.Sleep.
            _task = System.Threading.Tasks.Task.Factory.StartNew(MainLoop, _cancellation.Token, TaskCreationOptions.LongRunning);
        }

        protected void MainLoop(object obj)
        {
            try
            {
                while (!_cancellation.IsCancellationRequested)
                {
                    try
                    {
                        ScheduleNextRun();
                        Log.Info(string.Format("Next run is at {0}, sleeping...", _nextRun));

                        // Polling once a second lets Stop and ForceNow take effect within about a
                        // second; a null _nextRun ends the wait at once, because a lifted
                        // comparison with null is false.
                        while (DateTime.Now < _nextRun && !_cancellation.IsCancellationRequested)
                        {
                            Thread.Sleep(1000);
                        }

                        _cancellation.Token.ThrowIfCancellationRequested();

                        // While TryStart refuses, the reported next run time moves 5 s later and
                        // the loop sleeps 5 s, with cancellation as the sleep's condition, before
                        // asking again.
                        while (!_cancellation.IsCancellationRequested && !TryStart())
                        {
                            var postponement = TimeSpan.FromSeconds(5);
                            PostponeNextRun(postponement);

                            ((int)postponement.TotalMilliseconds).ThreadSleepWithCondition(() => _cancellation.IsCancellationRequested);
                        }

                        _cancellation.Token.ThrowIfCancellationRequested();

                        Log.Info("Starting run...");

                        _working = true;

                        DoWork(_cancellation.Token);

                        _mostRecentRun = DateTime.Now;
                    }
                    catch (OperationCanceledException)
                    {
                        Log.Info("Task cancellation requested");
                        throw;
                    }
                    catch (ThreadAbortException)
                    {
                        Log.Info("Thread has been aborted");
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // For any other error the loop sleeps 30 s; the next pass then recomputes
                        // _nextRun from the unchanged _mostRecentRun.
                        var postponement = TimeSpan.FromSeconds(30);

                        Log.Error(
                            string.Format(
                                "There was a an unhandled problem in main loop. Sleeping for {0}",
                                postponement), ex);

                        PostponeNextRun(postponement);

                        ((int)postponement.TotalMilliseconds).ThreadSleepWithCondition(() => _cancellation.IsCancellationRequested);
                    }
                    finally
                    {
                        // This runs on every exit from a pass, including cancellation, so the
                        // working flag is cleared and OnScanFinished is called each time.
                        _working = false;
                        OnScanFinished();

                        Log.Info("Ended");
                    }
                }
            }
            finally
            {
                Log.Info("Broke out of run loop");
            }
        }

        protected void PostponeNextRun(TimeSpan amount)
        {
            // Adding to a null _nextRun leaves it null.
            _nextRun = _nextRun + amount;
        }

        protected void ScheduleNextRun()
        {
            // Before the first successful run, null is passed in, and the configuration decides
            // what that means.
            _nextRun = _configuration.GetNextRunAt(_mostRecentRun);
        }

        public void Stop()
        {
            if (_task != null)
            {
                try
                {
                    // Wait rethrows the loop's cancellation wrapped in AggregateException;
                    // cancellations are swallowed, any other inner exception is rethrown, and the
                    // fields are cleared either way.
                    _cancellation.Cancel();
                    _task.Wait();
                }
                catch (OperationCanceledException)
                { }
                catch (AggregateException ex)
                {
                    foreach (var ie in ex.InnerExceptions)
                    {
                        if (!(ie is OperationCanceledException))
                        {
                            throw ie;
                        }
                    }

                }
                finally
                {
                    _cancellation = null;
                    _task = null;
                }
            }
        }

        public void ForceNow()
        {
            // This takes effect at the loop's next one-second check while it is waiting for the
            // run time; it does not interrupt a run that is already in progress.
            _nextRun = DateTime.Now;
        }

        public void Dispose()
        {
            Stop();
        }

        public PeriodicalTaskStatus GetStatus()
        {
            // The status text is asked of the subclass only while DoWork is running, and is null
            // otherwise.
            return new PeriodicalTaskStatus
            {
                IsRunning = _working,
                NextRunAt = _nextRun,
                PreviousRunAt = _mostRecentRun,
                Status = _working ? GetStatusDescription() : null,
            };
        }
    }
}
