using System;
using System.Runtime.Serialization;

namespace Agent.Data.Remote
{
	/// <summary>
	/// The agent's settings. Equal when all values are equal (the connection compared by value), so
	/// a store can skip saving unchanged settings.
	/// </summary>
	[DataContract (Name = "AgentSettings", Namespace = "Agent")]
	public class AgentSettings
	{
		/// <summary>
		/// A new instance each time: no location, SSL, system proxy, no SMTP reports, auto-update on, English.
		/// </summary>
		public static AgentSettings Default => new AgentSettings
		{
			Connection = new AgentConnectionSettings
			{
				UseSSL = true,
				Proxy = new AgentProxySettings ().AutoDetectedProxy (),
				Smtp = new AgentSmtpSettings { SmtpPort = 25 },
			},
			EnableAutoUpdate = true,
			UiCultureCode = "en",
		};

		[DataMember]
		public AgentConnectionSettings Connection { get; set; }

		[DataMember]
		public Guid AccountId { get; set; }

		[DataMember]
		public Guid DataCollectorId { get; set; }

		/// <summary>
		/// Set once the first-time setup has finished.
		/// </summary>
		[DataMember]
		public bool IsConfigured { get; set; }

		[DataMember]
		public bool EnableAutoUpdate { get; set; }

		/// <summary>
		/// Two-letter language of the control panel, e.g. "en"; null counts as "en".
		/// </summary>
		[DataMember]
		public string UiCultureCode { get { return _uiCultureCode ?? "en"; } set { _uiCultureCode = value; } }

		private string _uiCultureCode;

		public override bool Equals (object obj)
		{
			var other = obj as AgentSettings;
			return other != null
			       && Equals (Connection, other.Connection)
			       && AccountId == other.AccountId
			       && DataCollectorId == other.DataCollectorId
			       && IsConfigured == other.IsConfigured
			       && EnableAutoUpdate == other.EnableAutoUpdate
			       && UiCultureCode == other.UiCultureCode;
		}

		public override int GetHashCode ()
		{
			return Hash.Of (Connection, AccountId, DataCollectorId, IsConfigured, EnableAutoUpdate, UiCultureCode);
		}
	}

	/// <summary>
	/// How the agent reaches the server. Value equality, the proxy and SMTP settings compared by value.
	/// </summary>
	[DataContract (Name = "AgentConnectionSettings", Namespace = "Agent")]
	public class AgentConnectionSettings
	{
		/// <summary>
		/// The location (data collector) the agent reports for; null or Guid.Empty when none.
		/// </summary>
		[DataMember]
		public Guid? LocationId { get; set; }

		[DataMember]
		public bool UseSSL { get; set; }

		[DataMember]
		public AgentProxySettings Proxy { get; set; }

		/// <summary>
		/// Also send reports by mail through Smtp.
		/// </summary>
		[DataMember]
		public bool EnableSmtpReports { get; set; }

		[DataMember]
		public AgentSmtpSettings Smtp { get; set; }

		[DataMember]
		public string EmailReportsReceiver { get; set; }

		public override bool Equals (object obj)
		{
			var other = obj as AgentConnectionSettings;
			return other != null
			       && LocationId == other.LocationId
			       && UseSSL == other.UseSSL
			       && Equals (Proxy, other.Proxy)
			       && EnableSmtpReports == other.EnableSmtpReports
			       && Equals (Smtp, other.Smtp)
			       && EmailReportsReceiver == other.EmailReportsReceiver;
		}

		public override int GetHashCode ()
		{
			return Hash.Of (LocationId, UseSSL, Proxy, EnableSmtpReports, Smtp, EmailReportsReceiver);
		}
	}

	/// <summary>
	/// Mail server for SMTP reports. Value equality.
	/// </summary>
	[DataContract (Name = "AgentSmtpSettings", Namespace = "Agent")]
	public class AgentSmtpSettings
	{
		[DataMember]
		public string SmtpServer { get; set; }

		[DataMember]
		public int SmtpPort { get; set; }

		[DataMember]
		public string User { get; set; }

		[DataMember]
		public string Password { get; set; }

		[DataMember]
		public bool UseSsl { get; set; }

		/// <summary>
		/// The From address of report mails.
		/// </summary>
		[DataMember]
		public string DefaultSender { get; set; }

		public override bool Equals (object obj)
		{
			var other = obj as AgentSmtpSettings;
			return other != null
			       && SmtpServer == other.SmtpServer
			       && SmtpPort == other.SmtpPort
			       && User == other.User
			       && Password == other.Password
			       && UseSsl == other.UseSsl
			       && DefaultSender == other.DefaultSender;
		}

		public override int GetHashCode ()
		{
			return Hash.Of (SmtpServer, SmtpPort, User, Password, UseSsl, DefaultSender);
		}
	}

	/// <summary>
	/// The location an id stands for, as the server names it. Value equality.
	/// </summary>
	[DataContract (Name = "LocationInfo", Namespace = "Agent")]
	public class LocationInfo
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string CompanyName { get; set; }

		public override bool Equals (object obj)
		{
			var other = obj as LocationInfo;
			return other != null && Name == other.Name && CompanyName == other.CompanyName;
		}

		public override int GetHashCode ()
		{
			return Hash.Of (Name, CompanyName);
		}
	}

	internal static class Hash
	{
		/// <summary>
		/// Combines the values' hash codes; null counts as 0.
		/// </summary>
		public static int Of (params object[] values)
		{
			unchecked
			{
				var hash = 17;
				foreach (var value in values)
					hash = hash * 31 + (value?.GetHashCode () ?? 0);
				return hash;
			}
		}
	}
}
