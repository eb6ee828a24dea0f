using System;
using System.Runtime.Serialization;

namespace Agent.Data.Remote
{
	/// <summary>
	/// Which proxy the agent uses. Changed through the methods below, which return this instance.
	/// Value equality.
	/// </summary>
	[DataContract (Name = "AgentProxySettings", Namespace = "Agent")]
	public class AgentProxySettings
	{
		[DataMember]
		public ProxyType ProxyType { get; private set; }

		/// <summary>
		/// The proxy (or proxy script) address; set only for ProxyType.Manual.
		/// </summary>
		[DataMember]
		public Uri ProxyUri { get; private set; }

		[DataMember]
		public ProxyAuthentication Authentication { get; private set; }

		[IgnoreDataMember]
		public bool IsAuthenticationEnabled => Authentication == ProxyAuthentication.HttpCredentials;

		[DataMember]
		public string Username { get; private set; }

		[DataMember]
		public string Password { get; private set; }

		[DataMember]
		public string Domain { get; private set; }

		/// <summary>
		/// Connect directly; clears address and credentials.
		/// </summary>
		public AgentProxySettings NoProxy ()
		{
			return Set (ProxyType.None, null).WithoutAuthentication ();
		}

		/// <summary>
		/// Use the system's proxy settings; clears address and credentials.
		/// </summary>
		public AgentProxySettings AutoDetectedProxy ()
		{
			return Set (ProxyType.System, null).WithoutAuthentication ();
		}

		/// <summary>
		/// Use the given proxy; credentials are left as they are.
		/// </summary>
		public AgentProxySettings HttpProxy (Uri proxyUri)
		{
			return Set (ProxyType.Manual, proxyUri);
		}

		public AgentProxySettings WithAuthentication (string username, string password, string domain)
		{
			Authentication = ProxyAuthentication.HttpCredentials;
			Username = username;
			Password = password;
			Domain = domain;
			return this;
		}

		/// <summary>
		/// Turns authentication off and forgets the credentials.
		/// </summary>
		public AgentProxySettings WithoutAuthentication ()
		{
			Authentication = ProxyAuthentication.None;
			Username = null;
			Password = null;
			Domain = null;
			return this;
		}

		private AgentProxySettings Set (ProxyType type, Uri uri)
		{
			ProxyType = type;
			ProxyUri = uri;
			return this;
		}

		public override bool Equals (object obj)
		{
			var other = obj as AgentProxySettings;
			return other != null
			       && ProxyType == other.ProxyType
			       && Equals (ProxyUri, other.ProxyUri)
			       && Authentication == other.Authentication
			       && Username == other.Username
			       && Password == other.Password
			       && Domain == other.Domain;
		}

		public override int GetHashCode ()
		{
			return Hash.Of (ProxyType, ProxyUri, Authentication, Username, Password, Domain);
		}
	}

	/// <summary>
	/// Stored by value: None 0, System 1, Manual 2.
	/// </summary>
	public enum ProxyType
	{
		/// <summary>
		/// Direct connection.
		/// </summary>
		None = 0,

		/// <summary>
		/// The system's (auto-detected) proxy.
		/// </summary>
		System = 1,

		/// <summary>
		/// A given HTTP proxy.
		/// </summary>
		Manual = 2,
	}
}
