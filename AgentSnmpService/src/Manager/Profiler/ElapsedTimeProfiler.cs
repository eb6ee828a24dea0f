using System;
using Shared.Profiling;

namespace Agent.SnmpService.Manager.Profiler
{
	/// <summary>
	/// The shared ElapsedTimeProfiler that hands the elapsed time to a callback on Dispose.
	/// </summary>
	public class ElapsedTimeProfiler : Shared.Profiling.ElapsedTimeProfiler
	{
		public ElapsedTimeProfiler(Action<TimeSpan> elapsed) : base(new CallbackStorage(elapsed))
		{
		}

		private class CallbackStorage : ISampleStorage<TimeSpan>
		{
			private readonly Action<TimeSpan> _callback;

			public CallbackStorage(Action<TimeSpan> callback)
			{
				_callback = callback;
			}

			public void Add(TimeSpan sample)
			{
				_callback(sample);
			}
		}
	}
}
