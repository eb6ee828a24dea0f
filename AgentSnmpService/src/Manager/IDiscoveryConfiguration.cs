namespace Agent.SnmpService.Manager
{
    /// <summary>
    /// Supplies the address pool and the community strings used for discovery.
    /// </summary>
    public interface IDiscoveryConfiguration : IConfigurationBase
    {
        DiscoveryIpPool GetDiscoveryIps();
        string[] GetCommunities();
    }
}
