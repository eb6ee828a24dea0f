/*
 * Maps AgentSettings to and from single keys of an IKeyValueConfiguration. LoadSettings builds the
 * whole object key by key with fallbacks, and SaveSettings writes every field back and then calls
 * Save once. The data collector id and the configured flag also have their own getters and
 * setters. Writes and LoadSettings share one lock, so a load on this instance never mixes keys
 * from before and after a concurrent save; the lone getters read without it.
 */
namespace Agent.SnmpService.Manager
{
	using System;
	using Agent.AutoUpdater;
	using Agent.Data.Remote;

	/// <summary>
	/// The service's settings, one key each in the key-value configuration (the settings file).
	/// Keys that are missing read as AgentSettings.Default.
	/// </summary>
	public class KeyValueEnvironmentSettingsStorage : IEnvironmentSettingsStorage
	{
		private readonly IKeyValueConfiguration _configuration;
		/// <summary>
		/// Serializes multi-key reads and writes on this instance, so a load cannot interleave with
		/// a save.
		/// </summary>
		private readonly object _lock = new object();

		public KeyValueEnvironmentSettingsStorage(IKeyValueConfiguration configuration)
		{
			_configuration = configuration;
		}

		public AgentSettings LoadSettings()
		{
			lock (_lock)
			{
				var defaults = AgentSettings.Default;
				var proxy = new AgentProxySettings();
				// ProxyType is stored as its int value and falls back to the default's type; any
				// value other than None or Manual, unknown numbers included, selects
				// auto-detection.
				switch ((ProxyType)_configuration.Get("ProxyType", (int)defaults.Connection.Proxy.ProxyType))
				{
					case ProxyType.None:
						proxy.NoProxy();
						break;
					case ProxyType.Manual:
						// new Uri throws on null or malformed text, so a Manual type saved without
						// a valid address makes LoadSettings throw.
						proxy.HttpProxy(new Uri(_configuration.Get("ProxyUri")));
						break;
					default:
						proxy.AutoDetectedProxy();
						break;
				}
				// Credentials are attached only when this flag is set; otherwise any stored
				// username, password and domain are ignored.
				if (_configuration.Get("ProxyAuthentication", false))
					proxy.WithAuthentication(_configuration.Get("ProxyUsername"), _configuration.Get("ProxyPassword"), _configuration.Get("ProxyDomain"));

				// Most missing keys fall back to AgentSettings.Default. The SMTP enable and SSL
				// flags default to false instead, the report receiver to
				// SystemSettings.EmailReportsReceiver, and a missing AccountId to Guid.Empty.
				return new AgentSettings
				{
					Connection = new AgentConnectionSettings
					{
						LocationId = _configuration.TryGetGuid("LocationId"),
						UseSSL = _configuration.Get("UseSSL", defaults.Connection.UseSSL),
						Proxy = proxy,
						EnableSmtpReports = _configuration.Get("EnableSmtpReports", false),
						Smtp = new AgentSmtpSettings
						{
							SmtpServer = _configuration.Get("SmtpServer"),
							SmtpPort = _configuration.Get("SmtpPort", defaults.Connection.Smtp.SmtpPort),
							User = _configuration.Get("SmtpUser"),
							Password = _configuration.Get("SmtpPassword"),
							UseSsl = _configuration.Get("SmtpUseSsl", false),
							DefaultSender = _configuration.Get("SmtpDefaultSender")
						},
						EmailReportsReceiver = _configuration.Get("EmailReportsReceiver", SystemSettings.EmailReportsReceiver)
					},
					AccountId = _configuration.TryGetGuid("AccountId") ?? Guid.Empty,
					DataCollectorId = GetDataCollectorId(),
					IsConfigured = GetIsConfigured(),
					EnableAutoUpdate = _configuration.Get("EnableAutoUpdate", defaults.EnableAutoUpdate),
					UiCultureCode = _configuration.Get("UiCultureCode", defaults.UiCultureCode)
				};
			}
		}

		public void SaveSettings(AgentSettings settings)
		{
			lock (_lock)
			{
				var connection = settings.Connection;
				// A null LocationId removes the key rather than storing text.
				SetOrRemove("LocationId", connection.LocationId?.ToString());
				_configuration.Set("UseSSL", connection.UseSSL);
				_configuration.Set("ProxyType", (int)connection.Proxy.ProxyType);
				SetOrRemove("ProxyUri", connection.Proxy.ProxyUri?.ToString());
				_configuration.Set("ProxyAuthentication", connection.Proxy.IsAuthenticationEnabled);
				SetOrRemove("ProxyUsername", connection.Proxy.Username);
				SetOrRemove("ProxyPassword", connection.Proxy.Password);
				SetOrRemove("ProxyDomain", connection.Proxy.Domain);
				_configuration.Set("EnableSmtpReports", connection.EnableSmtpReports);
				SetOrRemove("SmtpServer", connection.Smtp?.SmtpServer);
				// Smtp may be null: port 25 and SSL false are then written, and the SMTP text keys
				// are removed.
				_configuration.Set("SmtpPort", connection.Smtp?.SmtpPort ?? 25);
				SetOrRemove("SmtpUser", connection.Smtp?.User);
				SetOrRemove("SmtpPassword", connection.Smtp?.Password);
				_configuration.Set("SmtpUseSsl", connection.Smtp?.UseSsl ?? false);
				SetOrRemove("SmtpDefaultSender", connection.Smtp?.DefaultSender);
				SetOrRemove("EmailReportsReceiver", connection.EmailReportsReceiver);
				_configuration.Set("AccountId", settings.AccountId.ToString());
				_configuration.Set("DataCollectorId", settings.DataCollectorId.ToString());
				_configuration.Set("IsConfigured", settings.IsConfigured);
				_configuration.Set("EnableAutoUpdate", settings.EnableAutoUpdate);
				_configuration.Set("UiCultureCode", settings.UiCultureCode);
				// One Save call covers every Set and Remove above.
				_configuration.Save();
			}
		}

		/// <summary>
		/// Guid.Empty when TryGetGuid finds no Guid.
		/// </summary>
		public Guid GetDataCollectorId()
		{
			return _configuration.TryGetGuid("DataCollectorId") ?? Guid.Empty;
		}

		/// <summary>
		/// Removes the id and saves at once, so the next GetDataCollectorId returns Guid.Empty.
		/// </summary>
		public void ResetDataCollectorId()
		{
			lock (_lock)
			{
				_configuration.Remove("DataCollectorId");
				_configuration.Save();
			}
		}

		public bool GetIsConfigured()
		{
			return _configuration.Get("IsConfigured", false);
		}

		/// <summary>
		/// Saves immediately, unlike the separate Set calls inside SaveSettings.
		/// </summary>
		public void SetIsConfigured(bool value)
		{
			lock (_lock)
			{
				_configuration.Set("IsConfigured", value);
				_configuration.Save();
			}
		}

		private void SetOrRemove(string key, string value)
		{
			if (value == null)
				_configuration.Remove(key);
			else
				_configuration.Set(key, value);
		}
	}
}
