/*
 * Keeps the settings for one location current by polling a remote config service on a timer and
 * passing changed settings to a callback. SetLocation starts or restarts the timer, and each tick
 * calls DoLoadConfig, which replaces the cached settings only when they differ.
 * GetConfigurationStatus reads the location id, the cached settings and the up-to-date flag that
 * these ticks maintain.
 */
namespace Agent.SnmpService.Manager
{
	using System;
	using System.Reflection;
	using System.Threading;
	using Agent.Data.Remote;
	using log4net;
	using Server.Data.Dto;
	using Shared.Interfaces;

	public class ConfigManager : IConfigManager, IConfigurationStatusTracker, IDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly Func<IAgentConfigService> _agentConfigServiceFactory;
		private readonly IWhenLocationSettingsChanged _callback;

		private LocationDto _location;
		private Guid _locationId;
		private bool _isUpToDate;
		private Timer _locationTimer;

		/// <summary>
		/// The checks run in order, so a missing location id takes precedence over missing or stale
		/// settings.
		/// </summary>
		public ConfigurationStatus GetConfigurationStatus()
		{
			if (_locationId == Guid.Empty)
				return ConfigurationStatus.NoLocation;
			if (_location == null)
				return ConfigurationStatus.NoConfiguration;
			if (!_isUpToDate)
				return ConfigurationStatus.OutdatedConfiguration;
			return ConfigurationStatus.UpToDate;
		}

		public ConfigManager(Func<IAgentConfigService> agentConfigServiceFactory, IWhenLocationSettingsChanged callback)
		{
			_agentConfigServiceFactory = agentConfigServiceFactory;
			_callback = callback;
			_isUpToDate = false;
		}
		public void SetLocation(Guid locationId)
		{
			_locationId = locationId;
			_locationTimer?.Dispose();
			// The first load runs immediately, and the lambda reads the _locationId field at each
			// tick.
			_locationTimer = new Timer(state => DoLoadConfig(_locationId), null, 0, GetDelayMilliseconds());
		}

		private int GetDelayMilliseconds()
		{
			// Polls every 30 seconds while a location is set but nothing has loaded yet, and every
			// 10 minutes otherwise.
			return _locationId != Guid.Empty && _location == null ? 30000 : 600000;
		}
		private void DoLoadConfig(Guid locationId)
		{
			try
			{
				Log.Info($"Loading location {locationId} settings");
				var result = _agentConfigServiceFactory().GetLocationSettings(locationId);
				if (result != null && !result.Equals(_location))
				{
					_location = result;
					// Recomputes the delay now that settings exist, which moves a 30-second poll
					// to 10 minutes.
					_locationTimer.Change(GetDelayMilliseconds(), GetDelayMilliseconds());
					_callback.LocationSettingsChanged(result);
				}
				_isUpToDate = true;
			}
			catch (Exception ex)
			{
				Log.Error("Unable to load location settings. Continuing to use old settings if available", ex);
				_isUpToDate = false;
			}
		}

		public void Dispose()
		{
			_locationTimer?.Dispose();
			(_callback as IDisposable)?.Dispose();
		}
	}
}
