/*
 * Hands out a new LoggingPoll on each CreatePoll call, all sharing the one database given at
 * construction.
 */
using Agent.Data.CollectedData;

namespace Agent.SnmpService.Manager
{
    public class DefaultPollFactory : IPollFactory
    {
        private readonly IDatabase _database;

        public DefaultPollFactory(IDatabase database)
        {
            _database = database;
        }

        public IPoll CreatePoll()
        {
            return new LoggingPoll(_database);
        }
    }
}
