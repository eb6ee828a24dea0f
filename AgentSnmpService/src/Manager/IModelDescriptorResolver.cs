using System.Net;

namespace Agent.SnmpService.Manager
{
    /// <summary>
    /// Identifies a device's model from its IP address and community string.
    /// </summary>
    public interface IModelDescriptorResolver
    {
        ModelDescriptor Resolve(IPAddress ipAddress, string community);
    }
}
