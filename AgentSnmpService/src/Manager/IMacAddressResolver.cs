using System.Net.NetworkInformation;

namespace Agent.SnmpService.Manager
{
    /// <summary>
    /// Finds a device's physical address through the given SNMP channel.
    /// </summary>
    public interface IMacAddressResolver
    {
        PhysicalAddress Resolve(ISnmpChannel snmpChannel);
    }
}
