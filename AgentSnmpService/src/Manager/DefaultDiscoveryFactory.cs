/*
 * Builds a new LoggingDiscovery on each Create call, and every instance is given the same database
 * passed in at construction.
 */
using Agent.Data.CollectedData;
using Server.Data.Dto;

namespace Agent.SnmpService.Manager
{
    public class DefaultDiscoveryFactory : IDiscoveryFactory
    {
        private readonly IDatabase _database;

        public DefaultDiscoveryFactory(IDatabase database)
        {
            _database = database;
        }

        public IDiscovery Create()
        {
            return new LoggingDiscovery(_database);
        }
    }
}
