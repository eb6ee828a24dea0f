/*
 * Holds an IP address range as two endpoints, each serialized through JsonIPAddressConverter. It
 * gives the range value equality, so two instances with equal endpoints compare and hash alike.
 */
using System.Net;
using Newtonsoft.Json;

namespace Agent.ControlPanel.Services
{
    public class IpRangeRendition
    {
        [JsonConverter(typeof(JsonIPAddressConverter))]
        public IPAddress RangeFrom { get; set; }
        [JsonConverter(typeof(JsonIPAddressConverter))]
        public IPAddress RangeTo { get; set; }

        protected bool Equals(IpRangeRendition other)
        {
            return (Equals(RangeFrom, other.RangeFrom) && Equals(RangeTo, other.RangeTo));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // An exact type match is required, so a derived instance never equals a base one.
            if (obj.GetType() != GetType())
                return false;
            return (Equals((IpRangeRendition)obj));
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null endpoint hashes as 0, and multiplying by 397 makes swapped endpoints
                // usually hash differently; unchecked lets the product wrap.
                return ((RangeFrom != null ? RangeFrom.GetHashCode() : 0) * 397) ^ (RangeTo != null ? RangeTo.GetHashCode() : 0);
            }
        }
    }
}
