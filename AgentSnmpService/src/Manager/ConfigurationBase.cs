using System;
using Server.Data;
using Server.Data.Dto;

namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// A job's view of its location's settings. The throughput is the polling schedule's unless
	/// a job reads its own.
	/// </summary>
	public abstract class ConfigurationBase : IConfigurationBase
	{
		protected ConfigurationBase(LocationDto location)
		{
			Location = location;
		}

		protected LocationDto Location { get; }

		public abstract DateTime GetNextRunAt(DateTime? lastRunAt);

		public virtual ThroughputUsage GetThroughputUsage()
		{
			return Location.Pooling.ThroughputUsage;
		}
	}
}
