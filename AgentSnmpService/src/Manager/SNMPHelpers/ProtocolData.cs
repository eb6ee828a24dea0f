/*
 * Holds the SNMP port and protocol version that every query shares, defaulting to 161 and version
 * 1; VerNum maps the version to 1, 2 or 3.
 */
using Lextm.SharpSnmpLib;

namespace Agent.SnmpService.Manager.SNMPHelpers
{
	public class ProtocolData
	{
		public static int Port = 161;
		public static VersionCode Ver = VersionCode.V1;

		public static int VerNum
		{
			get
			{
				switch (Ver)
				{
					case VersionCode.V1:
						return 1;
					case VersionCode.V2:
						return 2;
					case VersionCode.V3:
						return 3;
					default:
						throw new System.Exception("Bad version code selected");
				}
			}
		}
	}
}
