/*
 * Builds an IWebProxy from agent proxy settings. It returns the system proxy, or a manual proxy
 * with optional credentials. It returns null when the settings are null or the proxy type matches
 * neither case.
 */
using System;
using System.Net;
using System.Reflection;
using Agent.Data.Remote;

namespace Agent.SnmpService
{
	public static class ProxyExtensions
	{
		//https://docs.microsoft.com/en-us/dotnet/api/system.net.proxycache?redirectedfrom=MSDN&view=netframework-4.7
		//https://social.msdn.microsoft.com/Forums/vstudio/en-US/42d59bb2-3974-4afb-ac06-5bc3a8eec005/verify-whether-proxy-server-is-via-it-or-pac-file?forum=netfxnetcom
		public static IWebProxy CreateDefaultProxySettings(this AgentProxySettings settings)
		{
			IWebProxy proxy = null;
			if (settings != null)
			{
				switch (settings.ProxyType)
				{
					case ProxyType.System:
						proxy = WebRequest.GetSystemWebProxy();
						break;
					case ProxyType.Manual:
						var uri = settings.ProxyUri;
						proxy = new WebProxy(uri, BypassOnLocal: false);
						if (IsProxyScript(uri))
						{
							// The URI is written into WebProxy's non-public ScriptLocation
							// property through reflection, so the manual proxy is also used as a
							// script location.
							var prop = typeof(WebProxy).GetProperty("ScriptLocation",
								BindingFlags.NonPublic | BindingFlags.Instance);
							prop.SetValue(proxy, uri, null);
						}
						if (settings.IsAuthenticationEnabled)
						{
							proxy.Credentials = new NetworkCredential(settings.Username, settings.Password, settings.Domain ?? string.Empty);
						}
						break;
				}
			}

			return proxy;
		}

		private static bool IsProxyScript(Uri uri)
		{
			// A URI whose path or query goes beyond the root, such as /proxy.pac, counts as a
			// script; a bare root path does not.
			return uri != null && uri.PathAndQuery != "/";
		}
	}
}
