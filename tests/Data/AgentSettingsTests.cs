/*
 * Checks value equality of AgentSettings: two fresh copies from Settings() compare equal and have
 * equal hash codes, while a change to one nested part in a single copy makes the two differ. The
 * changed parts are the proxy's authentication, the SMTP port and the location id.
 */
using System;
using Agent.Data.Remote;
using Xunit;

namespace Agent.Tests.Data
{
	public class AgentSettingsTests
	{
		/// <summary>
		/// A fresh copy of the same settings on each call, with every part set.
		/// </summary>
		internal static AgentSettings Settings ()
		{
			// Each call builds every nested object anew, so changing one copy's proxy, SMTP
			// settings or connection below leaves the copy it is compared with untouched.
			return new AgentSettings
			{
				Connection = new AgentConnectionSettings
				{
					LocationId = new Guid ("6b3c1a52-52f4-4c43-9a43-2a1b1f0d0c11"),
					UseSSL = true,
					Proxy = new AgentProxySettings ().HttpProxy (new Uri ("http://proxy.example:8080")).WithAuthentication ("user", "secret", "DOMAIN"),
					EnableSmtpReports = true,
					Smtp = new AgentSmtpSettings { SmtpServer = "mail.example", SmtpPort = 25, DefaultSender = "agent@example" },
					EmailReportsReceiver = "reports@example",
				},
				AccountId = new Guid ("2c9d7e31-1f0a-4b8e-9d6c-7a5b3e1f0d22"),
				DataCollectorId = new Guid ("0f8e4b1d-9a55-4d7e-8c2b-5d3f0e9a7b21"),
				EnableAutoUpdate = true,
				UiCultureCode = "en",
			};
		}

		[Fact]
		public void Settings_with_the_same_values_are_equal_and_a_changed_proxy_smtp_or_location_makes_them_differ ()
		{
			Assert.Equal (Settings (), Settings ());
			Assert.Equal (Settings ().GetHashCode (), Settings ().GetHashCode ());

			var proxy = Settings ();
			proxy.Connection.Proxy.WithoutAuthentication ();
			Assert.NotEqual (Settings (), proxy);

			var smtp = Settings ();
			smtp.Connection.Smtp.SmtpPort = 587;
			Assert.NotEqual (Settings (), smtp);

			var location = Settings ();
			// Guid.Empty differs from the fixed location id, so this single field is all that
			// separates the two copies.
			location.Connection.LocationId = Guid.Empty;
			Assert.NotEqual (Settings (), location);
		}
	}
}
