/*
 * Builds SNMP queries per device, defaulting to port 161, timeout 2500 and SNMP version 1.
 */
using System.Net;
using Lextm.SharpSnmpLib;

namespace Agent.SnmpService.Manager.Polling
{
    public interface ISnmpQueryFactory
    {
        ISnmpQuery Create(IPAddress ip, string community, int port = 161, int timeout = 2500, VersionCode version = VersionCode.V1);
    }
}
