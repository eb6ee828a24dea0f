/*
 * Controls the auto-update manager: start it, stop it, check whether it runs.
 */
namespace Agent.SnmpService.AutoUpdates
{
    public interface IAutoUpdateManager
    {
        bool IsRunning { get; }
        void Start();
        void Stop();
    }
}
