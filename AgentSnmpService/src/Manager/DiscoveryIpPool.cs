/*
 * Treats several IpPool ranges as one pool: membership, total size and address enumeration each
 * delegate to the individual ranges in order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Agent.Data.CollectedData;

namespace Agent.SnmpService.Manager {
    public class DiscoveryIpPool {
        protected IEnumerable<IpPool> Ranges;

        public DiscoveryIpPool( IEnumerable<IpPool> ranges ) {
            Ranges = ranges;
        }

        public bool Contain( IPAddress ip ) {
            return Ranges.Any( r => r.Contain( ip ) );
        }

        public long GetSize() {
            return Ranges.Sum( pool => pool.GetSize() );
        }

        public IEnumerable<IPAddress> GetAddresses() {
            // Overlapping ranges yield duplicate addresses here and are counted twice by GetSize.
            return Ranges.SelectMany( pool => pool );
        }
    }
}
