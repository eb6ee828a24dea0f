/*
 * Holds the work items and callbacks a ThreadedTasklist consumes: OnItemArrived runs per item,
 * while OnListFinished and OnListTerminated signal completion or stop.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Agent.SnmpService.Manager.Tasks;

public class Tasklist {
    public delegate void ListStateChanged();

    public ListStateChanged          OnListFinished;
    public ListStateChanged          OnListStarted;
    public ListStateChanged          OnListTerminated;
    public Func<object, Task>        OnItemArrived;
    public IEnumerable<object>       WorkObjects;
}
