/*
 * Runs a job repeatedly at a fixed interval on a System.Timers.Timer between Start and Stop;
 * Dispose releases the timer once.
 */
using System;
using System.Timers;

namespace Agent.SnmpService
{
	public class Scheduler : IDisposable
	{
		private readonly Timer _timer;
		private bool _disposed;

		public Scheduler(Action periodicalJob, TimeSpan interval)
		{
			_timer = new Timer(interval.TotalMilliseconds);
			// Elapsed fires on a thread-pool thread, so runs can overlap if a job outlasts the
			// interval.
			_timer.Elapsed += (sender, args) => { periodicalJob(); };
			_timer.AutoReset = true;
		}

		public void Start()
		{
			_timer.Start();
		}

		public void Stop()
		{
			_timer.Stop();
		}

		public void Dispose()
		{
			if (!_disposed)
			{
				_disposed = true;
				_timer.Dispose();
			}
		}
	}
}
