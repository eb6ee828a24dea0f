using System;

namespace Agent.SnmpService.Manager
{
    /// <summary>
    /// Tracks discovery and polling runs. The TryStarting methods report through their result
    /// whether a run started.
    /// </summary>
    public interface IAgentStatus
    {
        bool IsDiscovering { get; }
        bool IsPolling { get; }
        bool TryStartingDiscovery();
        bool TryStartingPolling();
        void FinishDiscovery();
        void FinishPolling();
        bool IsFirstRun { get; }
        void ResetFirstRunFlag();
        event EventHandler<DiscoveryFinishedArgs> DiscoveryFinished;
    }
}
