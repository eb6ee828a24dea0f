/*
 * Named statistics channels for discovery, polling and report timings and counts, in three groups
 * that Profiler exposes. Each channel passes real samples to a Counter or ElapsedTime storage
 * under its own lock, and its ToString prints the name with the storage's summary. Profiler finds
 * the channels by reflection over the groups' public properties, so a property added to a group is
 * logged with no other change. A timer started by Start and each Dispose write that summary to the
 * log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using Shared.Profiling;

namespace Agent.SnmpService.Manager.Profiler
{
	/// <summary>
	/// A channel keeps the statistics of the samples added to it.
	/// </summary>
	public class ProfilerChannel<T>
	{
		private readonly ISampleStorage<T> _storage;
		private readonly object _lock = new object();

		public ProfilerChannel(string name, ISampleStorage<T> storage)
		{
			Name = name;
			_storage = storage;
		}

		public string Name { get; }

		public void AddSample(Sample<T> sample)
		{
			// Null and NullSample samples are dropped, so a skipped measurement is not counted as
			// a zero.
			if (sample == null || sample is NullSample<T>) return;
			// The lock serializes Add calls from several threads and keeps ToString from reading a
			// storage mid-update.
			lock (_lock) _storage.Add(sample.Value);
		}

		public override string ToString()
		{
			lock (_lock) return Name + ": " + _storage;
		}
	}

	public class NumberChannel : ProfilerChannel<long>
	{
		public NumberChannel(string name) : base(name, new CounterStorage())
		{
		}

		private class CounterStorage : Counter, ISampleStorage<long>
		{
			public void Add(long sample)
			{
				// The cast picks Counter's Add(double) overload; without it this call would
				// recurse into itself.
				Add((double)sample);
			}
		}
	}

	public class TimeChannel : ProfilerChannel<TimeSpan>
	{
		public TimeChannel(string name) : base(name, new ElapsedTime())
		{
		}
	}

	public class DiscoveryChannels
	{
		public TimeChannel Time { get; } = new TimeChannel("Discovery.Time");
		public NumberChannel Devices { get; } = new NumberChannel("Discovery.Devices");
		public NumberChannel PacketsSent { get; } = new NumberChannel("Discovery.PacketsSent");
		public NumberChannel PacketsReceived { get; } = new NumberChannel("Discovery.PacketsReceived");
		public NumberChannel BytesSent { get; } = new NumberChannel("Discovery.BytesSent");
		public NumberChannel BytesReceived { get; } = new NumberChannel("Discovery.BytesReceived");
		public TimeChannel PacketSendTime { get; } = new TimeChannel("Discovery.PacketSendTime");
	}

	public class PollingChannels
	{
		public TimeChannel Time { get; } = new TimeChannel("Polling.Time");
		public NumberChannel Devices { get; } = new NumberChannel("Polling.Devices");
		public NumberChannel OidRequests { get; } = new NumberChannel("Polling.OidRequests");
		public TimeChannel TimePerDevice { get; } = new TimeChannel("Polling.TimePerDevice");
		public TimeChannel CachedPollTableRetrievalTime { get; } = new TimeChannel("Polling.CachedPollTableRetrievalTime");
		public NumberChannel PacketsSentPerDevice { get; } = new NumberChannel("Polling.PacketsSentPerDevice");
		public NumberChannel PacketsReceivedPerDevice { get; } = new NumberChannel("Polling.PacketsReceivedPerDevice");
		public NumberChannel BytesSentPerDevice { get; } = new NumberChannel("Polling.BytesSentPerDevice");
		public NumberChannel BytesReceivedPerDevice { get; } = new NumberChannel("Polling.BytesReceivedPerDevice");
		public NumberChannel OidTaskCount { get; } = new NumberChannel("Polling.OidTaskCount");
	}

	public class ReportChannels
	{
		public TimeChannel Time { get; } = new TimeChannel("Report.Time");
		public TimeChannel WcfTime { get; } = new TimeChannel("Report.WcfTime");
	}

	/// <summary>
	/// Logs the summary of every channel once an hour after Start, and once more on Dispose.
	/// Current is the last profiler built, for code that has no instance handed in.
	/// </summary>
	public class Profiler : IProfiler
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static readonly TimeSpan SummaryInterval = TimeSpan.FromHours(1);

		private Timer _timer;

		/// <summary>
		/// Every new Profiler replaces Current, including the one the static initializer builds, so
		/// Current is whichever instance was constructed last.
		/// </summary>
		public Profiler()
		{
			Current = this;
		}

		/// <summary>
		/// The initial instance is never started, so it logs nothing on a timer until someone calls
		/// Start on it.
		/// </summary>
		public static IProfiler Current { get; private set; } = new Profiler();

		public DiscoveryChannels Discovery { get; } = new DiscoveryChannels();
		public PollingChannels Polling { get; } = new PollingChannels();
		public ReportChannels Report { get; } = new ReportChannels();

		/// <summary>
		/// A started profiler keeps its timer, so repeated calls change nothing.
		/// </summary>
		public void Start()
		{
			// The first summary comes one hour after Start, then one every hour. The callback runs
			// on a thread-pool thread alongside sample additions, which the channel locks cover.
			if (_timer == null)
				_timer = new Timer(state => LogSummary(), null, SummaryInterval, SummaryInterval);
		}

		public void Dispose()
		{
			// Stops and drops the timer, so a later Start would create a new one; each Dispose
			// call logs one more summary.
			_timer?.Dispose();
			_timer = null;
			LogSummary();
		}

		private IEnumerable<object> Channels()
		{
			// Each property value is a channel whose ToString gives one line, such as
			// "Polling.Devices: " followed by the Counter's summary.
			return new object[] { Discovery, Polling, Report }
				.SelectMany(group => group.GetType().GetProperties().Select(property => property.GetValue(group)));
		}

		private void LogSummary()
		{
			// One Info entry holds all channels, one line each.
			Log.Info("Profiler summary:" + Environment.NewLine + string.Join(Environment.NewLine, Channels()));
		}
	}
}
