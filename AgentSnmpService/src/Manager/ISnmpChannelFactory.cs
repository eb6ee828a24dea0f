/*
 * Creates an SNMP channel for one device address and community string.
 */
using System.Net;

namespace Agent.SnmpService.Manager
{
    public interface ISnmpChannelFactory
    {
        ISnmpChannel Create(IPAddress ip, string community);
    }
}
