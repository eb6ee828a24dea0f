/*
 * An IAutoUpdateManager that does nothing: Start and Stop are no-ops and IsRunning is always
 * false.
 */
namespace Agent.SnmpService.AutoUpdates
{
    public class NullAutoUpdateManager : IAutoUpdateManager
    {
        public void Start()
        {
        }

        public void Stop()
        {
        }

        public bool IsRunning => false;
    }
}
