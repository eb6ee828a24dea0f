/*
 * Caches agent settings loaded from a storage object and raises async events when they change or
 * when their location id changes. Settings loads lazily and falls back to AgentSettings.Default
 * when storage returns null, and Invalidate clears the cache so the next read reloads.
 */
namespace Agent.SnmpService.Manager
{
	using System;
	using System.Threading.Tasks;
	using Agent.Data.Remote;

	public class EnvironmentSettings : IEnvironmentSettings
	{
		private readonly IEnvironmentSettingsStorage _settingsStorage;

		private AgentSettings _settings;

		public Guid AccountId
		{
			get { return Settings.AccountId; }
		}
		public Guid DataCollectorId
		{
			get { return Settings.DataCollectorId; }
		}
		public bool IsConfigured
		{
			get { return Settings.IsConfigured; }
		}
		public AgentSettings Settings
		{
			get { return _settings ?? (_settings = _settingsStorage.LoadSettings() ?? AgentSettings.Default); }
		}

		public event Func<Task> SettingsChanged;
		public event Func<Task> LocationChanged;

		public void Invalidate()
		{
			_settings = null;
		}
		public EnvironmentSettings(IEnvironmentSettingsStorage settingsStorage)
		{
			_settingsStorage = settingsStorage;
		}

		protected virtual async Task OnSettingsChanged()
		{
			var handler = SettingsChanged;
			if (handler != null)
				await handler();
		}
		protected virtual async Task OnLocationChanged()
		{
			var handler = LocationChanged;
			if (handler != null)
				await handler();
		}

		private async Task UpdateSettings(AgentSettings settings)
		{
			// This is captured before replacement so that the location comparison below sees the
			// previous value.
			var oldSettings = Settings;

			if (!settings.Equals(Settings))
			{
				_settings = settings;
				_settingsStorage.SaveSettings(settings);
				await OnSettingsChanged();
			}

			// When both events fire, the settings event is awaited first.
			if (oldSettings != null && settings.Connection.LocationId != oldSettings.Connection.LocationId)
				await OnLocationChanged();
		}

		public async Task TryChangeSettings(AgentSettings settings)
		{
			// An empty location id clears the stored data collector id before the new settings are
			// compared and saved.
			if (settings.Connection.LocationId == Guid.Empty)
				_settingsStorage.ResetDataCollectorId();
			await UpdateSettings(settings);
		}

		public void MarkAsConfigured()
		{
			_settingsStorage.SetIsConfigured(true);
			// Drops the cache so that IsConfigured reloads from storage and reflects the new flag.
			Invalidate();
		}
	}
}
