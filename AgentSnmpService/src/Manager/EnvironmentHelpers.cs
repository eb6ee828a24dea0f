/*
 * Lists the .NET Framework versions installed on this machine by reading the NDP registry key
 * under HKLM. Each version key either gives its own version line or, when it has no Version value,
 * one line per subkey. The v4 subkeys can instead get a 4.5-family label derived from their
 * Release value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace Agent.SnmpService.Manager
{
	public static class EnvironmentHelpers
	{
		public static string[] TryGetInstalledNetFrameworks()
		{
			try
			{
				// GetInstalledNetFrameworks is an iterator, so its registry errors only appear
				// during ToArray. That is why the call sits inside this try.
				return GetInstalledNetFrameworks().ToArray();
			}
			catch (Exception e)
			{
				// Any failure is reported as a one-element array that holds the error message
				// instead of throwing.
				return new[] { string.Format("Cannot get available .net frameworks: {0}", e.Message) };
			}
		}

		public static IEnumerable<string> GetInstalledNetFrameworks()
		{
			string subkey = "SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\";
			RegistryKey baseKey;

			// An empty machine name opens the local machine's hive.
			baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");

			using (baseKey)
			using (var key = baseKey.OpenSubKey(subkey))
			{
				//get a list of subkeys for the NDP key
				string[] contents = key.GetSubKeyNames();
				foreach (string keyVersion in contents)
				{
					if (keyVersion.StartsWith("v"))
					{
						string fullVersion = null;
						using var currentKey = key.OpenSubKey(keyVersion);
						//get .NET Framework version value from 'Version' string value
						string version = (string)currentKey.GetValue("Version", "");
						//get Service Pack (SP) number from 'SP' DWORD value 
						string sp = currentKey.GetValue("SP", "").ToString();
						//get installation flag from 'Install' DWORD value
						string install = currentKey.GetValue("Install", "").ToString();
						// A key with no Install value gets its name plus version. If Install is
						// "1" and an SP value exists, the SP number is added as well, for example
						// "v3.5 3.5.30729.4926 SP1".
						if (install == "")
						{
							fullVersion = keyVersion + " " + version;
						}
						else if (sp != "" && install == "1")
						{
							fullVersion = keyVersion + " " + version + " SP" + sp;
						}

						// Keys that have their own Version are reported directly. Only keys
						// without one have their subkeys examined.
						if (version != "")
						{
							yield return fullVersion;
							continue;
						}
						//if keyVersion doesn't have a 'Version' value, open its first subkey.
						//Subkeys may have different names.
						string[] subkeys = currentKey.GetSubKeyNames();
						foreach (string subKeyName in subkeys)
						{
							using var subKey = currentKey.OpenSubKey(subKeyName);
							version = (string)subKey.GetValue("Version", "");
							if (version != "")
							{
								sp = subKey.GetValue("SP", "").ToString();
							}
							install = subKey.GetValue("Install", "").ToString();
							StringBuilder subKeyVersion = new StringBuilder();
							//Assume .NET Framework 4.5
							string framework = CheckFor45DotVersion(Convert.ToInt32(subKey.GetValue("Release")));
							if (keyVersion == "v4" && framework != null)
							{
								subKeyVersion.Append(framework);
								subKeyVersion.Append(" ");
							}
							else
							{
								subKeyVersion.Append(fullVersion);
							}
							if (install == "")
							{
								subKeyVersion.Append(keyVersion + " " + version);
							}
							else if (sp != "" && install == "1")
							{
								subKeyVersion.Append(subKeyName + " " + version + " SP" + sp);
							}
							else if (install == "1")
							{
								subKeyVersion.Append(subKeyName + " " + version);
							}

							yield return subKeyVersion.ToString();
						}
					}
				}
			}
		}

		/// <summary>
		/// Exact match first, then thresholds from highest to lowest. For example, 379893 gives
		/// "v4.5.2 or later", 378700 gives "v4.5.1 or later", and anything below 378389 gives null.
		/// </summary>
		private static string CheckFor45DotVersion(int releaseKey)
		{
			if (releaseKey == 381029) return "v4.6 preview";
			if (releaseKey >= 379893) return "v4.5.2 or later";
			if (releaseKey >= 378675) return "v4.5.1 or later";
			if (releaseKey >= 378389) return "v4.5 or later";
			return null;
		}
	}
}
