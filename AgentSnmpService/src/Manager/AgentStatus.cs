/*
 * Tracks whether the agent is discovering or polling, allowing at most one of the two at a time,
 * plus a first-run flag that stays true until ResetFirstRunFlag is called. Callers claim a run
 * with TryStartingDiscovery or TryStartingPolling and release it with the matching Finish method.
 * Every state change is made under one lock.
 */
using System;

namespace Agent.SnmpService.Manager
{
    public class AgentStatus : IAgentStatus
    {
        private readonly object _statusLock = new object();

        public AgentStatus()
        {
            IsFirstRun = true;
        }

        public event EventHandler<DiscoveryFinishedArgs> DiscoveryFinished;

        public void ResetFirstRunFlag()
        {
            lock (_statusLock)
            {
                if (IsFirstRun)
                {
                    IsFirstRun = false;
                }
            }
        }

        public bool IsDiscovering { get; private set; }
        public bool IsPolling { get; private set; }
        public bool IsFirstRun { get; private set; }

        /// <summary>
        /// Returns false with no change if either run is active. The check and the set share one
        /// lock, so two concurrent callers cannot both get true.
        /// </summary>
        public bool TryStartingDiscovery()
        {
            lock (_statusLock)
            {
                if (IsDiscovering || IsPolling)
                {
                    return false;
                }

                IsDiscovering = true;
                return true;
            }
        }

        public bool TryStartingPolling()
        {
            lock (_statusLock)
            {
                if (IsDiscovering || IsPolling)
                {
                    return false;
                }

                IsPolling = true;
                return true;
            }
        }

        public void FinishDiscovery()
        {
            lock (_statusLock)
            {
                IsDiscovering = false;
            }

            // The event is raised after the lock is released, so handlers may call back into this
            // object. Its args carry IsFirstRun as read at raise time.
            OnDiscoveryFinished();
        }

        protected void OnDiscoveryFinished()
        {
            DiscoveryFinished?.Invoke(this, new DiscoveryFinishedArgs(IsFirstRun));
        }

        public void FinishPolling()
        {
            lock (_statusLock)
            {
                IsPolling = false;
            }
        }
    }

    public class DiscoveryFinishedArgs : EventArgs
    {
        private readonly bool _isFirstRun;

        public bool IsFirstRun => _isFirstRun;

        public DiscoveryFinishedArgs(bool isFirstRun)
        {
            _isFirstRun = isFirstRun;
        }
    }
}
