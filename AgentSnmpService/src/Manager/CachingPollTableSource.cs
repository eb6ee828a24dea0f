using System.Runtime.Caching;

namespace Agent.SnmpService.Manager
{
    /// <summary>
    /// A poll table source that caches poll tables per printer key.
    /// </summary>
    public class CachingPollTableSource : IPollTableSource
    {
        private readonly MemoryCache _cache = new MemoryCache("PollTables");
        private readonly IPollTableSource _underlying;
        private readonly int _expiration;

        public CachingPollTableSource(IPollTableSource underlying, int expiration)
        {
            _underlying = underlying;
            _expiration = expiration;
        }

        /// <summary>
        /// The key is PrinterKey only, so agentVersion affects misses alone. Whatever was cached
        /// first is served until it expires.
        /// </summary>
        public PollTable GetPollTableFor(ModelDescriptor modelDescriptor, string agentVersion)
        {
            var pollTable = (PollTable) _cache.Get(modelDescriptor.PrinterKey);
            if (pollTable != null)
            {
                return pollTable;
            }

            var underlyingTable = _underlying.GetPollTableFor(modelDescriptor, agentVersion);
            // MemoryCache rejects null values, so a null table from the underlying source is
            // returned uncached. If another caller added the key first, Add keeps that entry and
            // this caller still returns its own table.
            if (underlyingTable != null)
                _cache.Add(modelDescriptor.PrinterKey, underlyingTable, new CacheItemPolicy
                {
                    AbsoluteExpiration = System.DateTimeOffset.Now.AddMilliseconds(_expiration)
                });

            return underlyingTable;
        }
    }
}
