/*
 * Makes an AutoUpdater on demand; Bootstrapper passes DefaultAutoUpdaterFactory built from
 * environment settings.
 */
namespace Agent.SnmpService.AutoUpdates
{
    public interface IAutoUpdaterFactory
    {
        AutoUpdater.AutoUpdater CreateAutoUpdater();
    }
}
