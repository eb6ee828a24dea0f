using System;
using System.Collections.Generic;
using System.Reflection;
using Agent.AutoUpdater;
using Agent.Data.Remote;
using Agent.SnmpService.AutoUpdates;
using Agent.SnmpService.FeatureFlagging;
using Agent.SnmpService.Manager;
using Agent.SnmpService.Remote;
using Server.Data.Dto;
using Shared.Interfaces;

namespace Agent.SnmpService
{
	/// <summary>
	/// Creates the agent's parts and joins them into the application.
	/// </summary>
	public class Bootstrapper
	{
		/// <summary>
		/// No part of the agent varies by feature yet: the profile reaches the control panel
		/// through its callers.
		/// </summary>
		public Bootstrapper(IFeatureProfile featureProfile)
		{
		}

		public AgentApplication BuildApplication(string dataDirectory, Func<IEnvironmentSettings, IAgentControlInterface, IAgentControlPanel> controlPanelFactory)
		{
			var environmentSettings = new EnvironmentSettings(new KeyValueEnvironmentSettingsStorage(new NiniKeyValueConfiguration(SystemSettings.ConfigurationFilePath)));
			var database = new SQLiteDatabase(dataDirectory);
			var discoveriesStorage = new SQLiteDiscoveriesStorage(database);
			var pollingStorage = new SQLitePollingStorage(database);
			var profiler = new Manager.Profiler.Profiler();
			var locationHandlers = new LocationSettingsChangedHandlers();

			var agentStatus = new Manager.AgentStatus();
			var modelsRegistry = new ModelsRegistry(SystemSettings.ModelsDirectoryApiEndpoint);
			var scheduleTimeCalculator = new PeriodicScheduleTimeCalculator();
			var discoverySchedulers = new DiscoverySchedulerFactory(location => new DiscoveryConfiguration(location, scheduleTimeCalculator),
				new DefaultDiscoveryFactory(database), discoveriesStorage, profiler, agentStatus, modelsRegistry);
			var discovery = new RestartSchedulerWhenLocationSettingsChanges(discoverySchedulers.Create);
			locationHandlers.Add(discovery);

			// The poll table source reads the poll tasks through the configuration that
			// PollingScannerFactory.Create has just made for the same location.
			PollingConfiguration pollingConfiguration = null;
			var pollingSchedulers = new PollingScannerFactory(
				location => pollingConfiguration = new PollingConfiguration(location, CreateAgentConfigService(environmentSettings), true,
					scheduleTimeCalculator, environmentSettings.DataCollectorId),
				pollingStorage, discoveriesStorage, new DefaultPollFactory(database), profiler,
				() => new CachingPollTableSource(new PollTableSource(pollingConfiguration), SystemSettings.GetPollTableCacheDuration()),
				agentStatus, modelsRegistry, Assembly.GetExecutingAssembly().GetName().Version.ToString(), environmentSettings);
			var polling = new RestartSchedulerWhenLocationSettingsChanges(pollingSchedulers.Create);
			locationHandlers.Add(polling);

			var reportsSender = new ReportsSenderFactory(environmentSettings, () => CreateAgentConfigService(environmentSettings),
				new ReportManager(new ViewerReportBuilder(pollingStorage), profiler), pollingStorage, profiler);
			var reporting = new RestartReportingWhenLocationsSettingsChanges(reportsSender, true, scheduleTimeCalculator);
			locationHandlers.Add(reporting);

			var configManager = new ConfigManager(() => CreateAgentConfigService(environmentSettings), locationHandlers);
			var controlService = new AgentControlService(environmentSettings, configManager, settings => new CompositeAgentConfigServiceClient(settings),
				discoveriesStorage, pollingStorage, reportsSender, reporting, discovery, polling);

			return new AgentApplication(environmentSettings, configManager, database,
				controlPanelFactory(environmentSettings, controlService),
				new AutoUpdateManager(new DefaultAutoUpdaterFactory(environmentSettings), SystemSettings.AutoUpdateCheckingInterval), profiler);
		}

		/// <summary>
		/// A client of the current settings, so a settings change applies from the next call.
		/// </summary>
		private static IAgentConfigService CreateAgentConfigService(IEnvironmentSettings environmentSettings)
		{
			return new CompositeAgentConfigServiceClient(environmentSettings.Settings.Connection);
		}

		/// <summary>
		/// Tells every location-driven part of the new location settings, in the order they joined,
		/// and stops them with the config manager.
		/// </summary>
		private class LocationSettingsChangedHandlers : IWhenLocationSettingsChanged, IDisposable
		{
			private readonly List<IWhenLocationSettingsChanged> _handlers = new List<IWhenLocationSettingsChanged>();

			public void Add(IWhenLocationSettingsChanged handler)
			{
				_handlers.Add(handler);
			}

			public void LocationSettingsChanged(LocationDto location)
			{
				foreach (var handler in _handlers)
					handler.LocationSettingsChanged(location);
			}

			public void Dispose()
			{
				foreach (var handler in _handlers)
					(handler as IDisposable)?.Dispose();
			}
		}
	}
}
