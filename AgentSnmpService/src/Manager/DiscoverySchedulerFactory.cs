/*
 * Assembles a DiscoveryScheduler for one location by wiring a DiscoveryExecutor from services held
 * by the factory and pieces made fresh on each Create call. The location's configuration comes
 * from the injected delegate and is passed to both the executor and the scheduler, so both work
 * from the same object.
 */
using System;
using Agent.Data;
using Agent.SnmpService.Manager.Profiler;
using Server.Data.Dto;

namespace Agent.SnmpService.Manager
{
    public class DiscoverySchedulerFactory
    {
        /// <summary>
        /// Maps a location to its discovery configuration; it is called once per Create.
        /// </summary>
        private readonly Func<LocationDto, IDiscoveryConfiguration> _discoveryConfigurationFactory;
        private readonly IDiscoveryFactory _discoveryFactory;
        private readonly IDiscoveriesStorage _discoveriesStorage;
        private readonly IProfiler _profiler;
        private readonly IAgentStatus _agentStatus;
        private readonly ModelsRegistry _modelsRegistry;

        public DiscoverySchedulerFactory(Func<LocationDto, IDiscoveryConfiguration> discoveryConfigurationFactory, IDiscoveryFactory discoveryFactory, IDiscoveriesStorage discoveriesStorage, IProfiler profiler, IAgentStatus agentStatus, ModelsRegistry modelsRegistry)
        {
            _discoveryConfigurationFactory = discoveryConfigurationFactory;
            _discoveryFactory = discoveryFactory;
            _discoveriesStorage = discoveriesStorage;
            _profiler = profiler;
            _agentStatus = agentStatus;
            _modelsRegistry = modelsRegistry;
        }

        public IDiscoveryScheduler Create(LocationDto location)
        {
            // The single configuration object is handed to the executor and to the scheduler
            // below, so they share its schedule and discovery settings.
            var configuration = _discoveryConfigurationFactory(location);
            // Each scheduler gets its own channel factory, and that one instance is shared by the
            // model descriptor resolver and the executor.
            var snmpChannelFactory = new SnmpChannelFactory();

            // The MAC address resolver and its network interface query are also created per
            // scheduler, while the storage, profiler, agent status and models registry are shared
            // across every scheduler this factory builds.
            return new DiscoveryScheduler(
                new DiscoveryExecutor(
                    _discoveryFactory,
                    _discoveriesStorage,
                    configuration,
                    _profiler,
                    new MacAddressResolver(new NetworkInterfaceSnmpQuery()),
                    new ModelDescriptorResolver(snmpChannelFactory),
                    snmpChannelFactory,
                    _modelsRegistry),
                configuration,
                _agentStatus);
        }
    }
}
