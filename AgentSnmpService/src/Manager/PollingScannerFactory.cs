/*
 * Builds a polling scheduler for one location. Each call creates the location's configuration
 * through the injected delegate, a new poll table source and a new MAC address resolver. It also
 * creates a single SnmpChannelFactory that the model resolver and the scanner both use. Storage,
 * poll factory, profiler, model registry, agent status and environment settings are shared by
 * every scheduler this factory creates. The same configuration object goes to both the scanner and
 * the scheduler, so the scanner polls with the settings the scheduler uses.
 */
using System;
using Agent.SnmpService.Manager.Profiler;
using Server.Data.Dto;

namespace Agent.SnmpService.Manager
{
	public class PollingScannerFactory
	{
		public PollingScannerFactory(Func<LocationDto, IPollingConfiguration> pollingConfigurationFactory, IPollingStorage pollingStorage, IDiscoveriesStorage discoveriesStorage, IPollFactory pollFactory, IProfiler profiler, Func<IPollTableSource> pollTableSourceFactory, IAgentStatus agentStatus, ModelsRegistry modelsRegistry, string agentVersion, IEnvironmentSettings environmentSettings)
		{
			_pollingConfigurationFactory = pollingConfigurationFactory;
			_pollingStorage = pollingStorage;
			_discoveriesStorage = discoveriesStorage;
			_pollFactory = pollFactory;
			_profiler = profiler;
			_pollTableSourceFactory = pollTableSourceFactory;
			_agentStatus = agentStatus;
			_modelsRegistry = modelsRegistry;
			_agentVersion = agentVersion;
			_environmentSettings = environmentSettings;
		}

		public IPollingScheduler Create(LocationDto location)
		{
			// Invoked once per call, so each location gets its own configuration instance.
			var pollingConfiguration = _pollingConfigurationFactory.Invoke(location);

			var pollTableSource = _pollTableSourceFactory.Invoke();
			// One channel factory serves both model resolution and polling queries for this
			// scanner.
			var snmpChannelFactory = new SnmpChannelFactory();
			return new PollingScheduler(
				new PollingScanner(
					_pollingStorage,
					_pollFactory,
					_discoveriesStorage,
					pollingConfiguration,
					pollTableSource,
					_profiler,
					new MacAddressResolver(new NetworkInterfaceSnmpQuery()),
					new ModelDescriptorResolver(snmpChannelFactory),
					snmpChannelFactory,
					_modelsRegistry,
					_agentVersion,
					_environmentSettings),
				pollingConfiguration,
				_agentStatus);
		}

		private readonly Func<LocationDto, IPollingConfiguration> _pollingConfigurationFactory;
		private readonly IPollingStorage _pollingStorage;
		private readonly IDiscoveriesStorage _discoveriesStorage;
		private readonly IPollFactory _pollFactory;
		private readonly IProfiler _profiler;
		private readonly Func<IPollTableSource> _pollTableSourceFactory;
		private readonly IAgentStatus _agentStatus;
		private readonly ModelsRegistry _modelsRegistry;
		private readonly string _agentVersion;
		private readonly IEnvironmentSettings _environmentSettings;
	}
}
