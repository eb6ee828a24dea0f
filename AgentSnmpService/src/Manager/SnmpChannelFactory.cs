/*
 * Opens SNMPv1 channels to port 161 of a device with the given community and a fixed 2500 timeout
 * value.
 */
using System.Net;
using Lextm.SharpSnmpLib;

namespace Agent.SnmpService.Manager
{
    public class SnmpChannelFactory : ISnmpChannelFactory
    {
        public ISnmpChannel Create(IPAddress ip, string community)
        {
            return new SnmpChannel(ip, 161, community, VersionCode.V1, 2500);
        }
    }
}
