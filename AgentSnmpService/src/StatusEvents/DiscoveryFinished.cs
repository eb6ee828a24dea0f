/*
 * Data-free status event; only its type carries meaning.
 */
namespace Agent.SnmpService.StatusEvents
{
    public class DiscoveryFinished
    {
        public DiscoveryFinished()
        {
        }
    }
}
