using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Agent
{
	public static class TaskExtensions
	{
		/// <summary>
		/// A faulted task rethrows its first inner exception with the stack it was thrown with,
		/// instead of an AggregateException.
		/// </summary>
		public static async Task PreserveStackTrace(this Task task)
		{
			try
			{
				await task.ConfigureAwait(false);
			}
			catch (AggregateException e) when (e.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
		}

		public static async Task<T> PreserveStackTrace<T>(this Task<T> task)
		{
			try
			{
				return await task.ConfigureAwait(false);
			}
			catch (AggregateException e) when (e.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}
}

namespace Agent.Infrastructure
{
	public static class ThreadExtensions
	{
		/// <summary>
		/// Sleeps the given milliseconds, waking early once the condition holds (checked every
		/// 100 ms).
		/// </summary>
		public static void ThreadSleepWithCondition(this int milliseconds, Func<bool> condition)
		{
			var watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < milliseconds && !condition())
				Thread.Sleep((int)Math.Min(100, Math.Max(0, milliseconds - watch.ElapsedMilliseconds)));
		}
	}
}
