/*
 * Processes a Tasklist's work objects on thread-pool workers coordinated by a dedicated manager
 * thread. RunWork starts that thread, which runs RunTasks: it queues NumThreads workers that share
 * one enumerator, pull items under a lock and wait up to two minutes for each item's task. The
 * manager waits for every worker's reset event, then calls OnListFinished, empties the work list
 * and sets Done. Terminate raises the Terminating flag so workers stop pulling items, waits for
 * the manager thread, then calls OnListTerminated. WaitUntilDone polls IsWorking.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using log4net;

using CancellationTokenSource = System.Threading.CancellationTokenSource;

namespace Agent.SnmpService.Manager.Tasks;

public class ThreadedTasklist {
    private readonly static ILog Log         = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
    public volatile bool         Terminating = false;
    public volatile bool         Done        = false;

    private int                    _maxThreads = 64;
    private int                    _numThreads = 20;
    private ManualResetEvent[]     _resetEvents;
    private Thread                 _managerThread;
    private IEnumerator<object>    _iter;
    private Tasklist               _tasks;

    /// <summary>
    /// Accepts only 1 to 63; any other value is silently ignored, so the initial 64 cannot be set
    /// again.
    /// </summary>
    protected int MaxThreads {
        get => _maxThreads;
        set {
            if ( value > 0 && value < 64 ) {
                _maxThreads = value;
            }
        }
    }

    /// <summary>
    /// Accepts 1 to MaxThreads - 1, e.g. at most 63 with MaxThreads 64, which also keeps the reset
    /// events within WaitHandle.WaitAll's 64-handle limit.
    /// </summary>
    public int NumThreads {
        get => _numThreads;
        set {
            if ( value > 0 && value < MaxThreads ) {
                _numThreads = value;
            }
        }
    }

    /// <summary>
    /// False before the first RunWork; true from then until RunTasks sets Done.
    /// </summary>
    public bool IsWorking => _managerThread != null && !Done;

    public void Terminate() {
        if ( _managerThread != null ) {
            // Only a running or waiting manager thread is signalled; OnListTerminated below is
            // still called in every case.
            if ( _managerThread.ThreadState == System.Threading.ThreadState.Running || _managerThread.ThreadState == System.Threading.ThreadState.WaitSleepJoin ) {
                Terminating = true;
                Log.Debug( "Closing taskmgr threads..." );

                // Workers check the flag only between items, so this can block for up to a full
                // item timeout. A manager thread that ended without seeing the flag cannot clear it.
                while ( Terminating && _managerThread.IsAlive ) {
                    Thread.Sleep( 50 );
                }
                Terminating = false;

                Log.Debug( "Closed taskmgr threads..." );
            }
        }

        if ( _tasks?.OnListTerminated != null ) {
            Log.Debug( "onTerminated()..." );
            _tasks.OnListTerminated();
        }

        Log.Debug( "Terminate() done." );
    }

    public void RunWork( Tasklist tasks ) {
        Done           = false;
        _managerThread = new Thread( RunTasks );
        _managerThread.Start( tasks );
    }

    public void RunTasks( object T ) {
        try {
            _tasks = ( Tasklist ) T;
            Log.Info( "Started running tasklist" );

            _resetEvents = new ManualResetEvent[NumThreads];
            // SetMaxThreads changes the process-wide thread pool, not just this list's workers.
            ThreadPool.SetMaxThreads( MaxThreads, MaxThreads );

            // One enumerator is shared by all workers; TryGetNextWorkItem serialises access to it.
            _iter = _tasks.WorkObjects.GetEnumerator();

            for ( int i = 0; i < NumThreads; i++ ) {
                _resetEvents[i] = new ManualResetEvent( false );
                ThreadPool.QueueUserWorkItem( WorkItemsMainLoop, i );
            }

            WaitHandle.WaitAll( _resetEvents );
            foreach ( var resetEvent in _resetEvents ) {
                resetEvent.Dispose();
            }
            // Cleared only after every worker has signalled, so no worker still locks on it.
            _iter = null;

            Log.Info( "Finished running tasklist" );

            if ( _tasks.OnListFinished != null ) {
                _tasks.OnListFinished();
            }

            // Clearing the flag here lets the waiting loop in Terminate end as soon as the list
            // has drained.
            if ( Terminating ) {
                Terminating = false;
            }

            Log.Info( "Done running tasks" );
            // Replaces the work list with an empty one, so rerunning the same Tasklist finds
            // nothing to process.
            _tasks.WorkObjects = new List<object>();
            Done               = true;
        } catch ( Exception e ) {
            Log.Fatal( "Error running tasks", e );
            throw;
        }
    }

    private bool TryGetNextWorkItem( out object workItem ) {
        // Locking keeps MoveNext and Current paired for one worker at a time.
        lock ( _iter ) {
            workItem = null;

            if ( _iter.MoveNext() ) {
                workItem = _iter.Current;

                return true;
            }

            return false;
        }
    }

    private void WorkItemsMainLoop( object threadIdx ) {
        var idx = ( int ) threadIdx;

        // The item is fetched before Terminating is checked, so a worker that sees the flag has
        // already taken one item, which it then skips.
        while ( TryGetNextWorkItem( out object workItem ) && !Terminating ) {
            if ( _tasks.OnItemArrived != null ) {
                if ( workItem != null ) {
                    try {
                        var        task        = _tasks.OnItemArrived( workItem );
                        var        tokenSource = new CancellationTokenSource();
                        const int pollingTimeout = 120000; // two minutes
                        // Waits up to 120000 ms; a faulted task makes Wait throw, which the catch
                        // below logs before the worker moves to the next item.
                        bool       finished    = task.Wait( pollingTimeout, tokenSource.Token );

                        if ( !finished ) {
                            tokenSource.Cancel();
                            Log.Error( string.Format( "Polling thread [{0}] timed out", idx ) );
                        }
                    } catch ( Exception e ) {
                        Log.Error( string.Format( "Error executing work item: {0}", workItem ), e );
                    }
                } else {
                    Log.Warn( "null queue item!" );
                }
            }
        }

        // Reached whenever the loop ends, telling the manager's WaitAll that this worker is
        // finished.
        _resetEvents[idx].Set();
    }

    public void WaitUntilDone( CancellationToken token ) {
        // Polls every 50 ms; cancelling the token throws here but leaves the work itself running.
        while ( IsWorking ) {
            token.ThrowIfCancellationRequested();
            Thread.Sleep( 50 );
        }
    }
}
