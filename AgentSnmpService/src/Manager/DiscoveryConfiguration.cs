/*
 * Gives the discovery jobs their location's settings. The next run comes from the periodic
 * schedule calculator, and the throughput comes from the discovery section instead of polling. The
 * IP range strings are parsed into a DiscoveryIpPool.
 */
using System;
using System.Linq;
using System.Net;
using Agent.Data.CollectedData;
using Server.Data;
using Server.Data.Dto;

namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// The discovery settings of a location: its schedule, IP ranges ("first-last" or a single
	/// address) and communities.
	/// </summary>
	public class DiscoveryConfiguration : ConfigurationBase, IDiscoveryConfiguration
	{
		private readonly IPeriodicScheduleTimeCalculator _scheduleTimeCalculator;

		public DiscoveryConfiguration(LocationDto location, IPeriodicScheduleTimeCalculator scheduleTimeCalculator) : base(location)
		{
			_scheduleTimeCalculator = scheduleTimeCalculator;
		}

		public override DateTime GetNextRunAt(DateTime? lastRunAt)
		{
			// A null from the calculator becomes DateTime.MaxValue, which pushes the next run out
			// as far as it can go.
			return _scheduleTimeCalculator.GetNextTime(Location.Discovery, lastRunAt) ?? DateTime.MaxValue;
		}

		public override ThroughputUsage GetThroughputUsage()
		{
			return Location.Discovery.ThroughputUsage;
		}

		public DiscoveryIpPool GetDiscoveryIps()
		{
			return new DiscoveryIpPool(Location.Discovery.IpRanges.Select(range =>
			{
				var ends = range.Split('-');
				return new IpPool(IPAddress.Parse(ends[0].Trim()), IPAddress.Parse(ends[ends.Length - 1].Trim()));
			}).ToList());
		}

		public string[] GetCommunities()
		{
			return Location.Discovery.Communities.ToArray();
		}
	}
}
