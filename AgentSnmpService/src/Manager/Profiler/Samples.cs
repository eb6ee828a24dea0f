using System;

namespace Agent.SnmpService.Manager.Profiler
{
	/// <summary>
	/// One measured value. Add gives a new sample holding the sum, so samples can be accumulated.
	/// </summary>
	public abstract class Sample<T>
	{
		public abstract T Value { get; }

		public abstract Sample<T> Add(Sample<T> other);
	}

	public class NumberSample : Sample<long>
	{
		public NumberSample(long value)
		{
			Value = value;
		}

		public override long Value { get; }

		public override Sample<long> Add(Sample<long> other)
		{
			return new NumberSample(Value + other.Value);
		}
	}

	public class TimeSpanSample : Sample<TimeSpan>
	{
		public TimeSpanSample(TimeSpan value)
		{
			Value = value;
		}

		public override TimeSpan Value { get; }

		public override Sample<TimeSpan> Add(Sample<TimeSpan> other)
		{
			return new TimeSpanSample(Value + other.Value);
		}
	}

	/// <summary>
	/// A sample that is not recorded by a channel.
	/// </summary>
	public class NullSample<T> : Sample<T>
	{
		public override T Value => default(T);

		public override Sample<T> Add(Sample<T> other)
		{
			return other;
		}
	}
}
