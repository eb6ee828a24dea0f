using System.Threading;

namespace Agent.SnmpService.Manager
{
    public interface IPollingScanner
    {
        void DoWork(CancellationToken token);

        /// <summary>Progress of the running poll; null while none is sized.</summary>
        string GetStatusDescription();
    }

    public interface IPollingScheduler : IPeriodicalScheduler
    {
    }
}
