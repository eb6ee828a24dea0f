using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Agent.SnmpService
{
	/// <summary>
	/// Sends a report whenever the schedule says one is due, the schedule reading the times of the
	/// last successful and the last failed report. A send that did not run (another one was busy)
	/// is tried again a minute later.
	/// </summary>
	public class PeriodicalReportsSender : IPeriodicalReportsSender, IDisposable
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static readonly TimeSpan NotRunRetry = TimeSpan.FromMinutes(1);
		private static readonly TimeSpan LongestWait = TimeSpan.FromMinutes(1);

		private readonly object _lock = new object();
		private readonly IReportingSchedule _schedule;
		private readonly IReportsSender _reportsSender;

		private CancellationTokenSource _cancellation;
		private Task _task;
		private DateTime? _lastSuccess;
		private DateTime? _lastFailure;

		public PeriodicalReportsSender(IReportingSchedule schedule, IReportsSender reportsSender)
		{
			_schedule = schedule;
			_reportsSender = reportsSender;
		}

		/// <summary>When the next report is due; null before Start, MaxValue for never.</summary>
		public DateTime? NextReportAt { get; private set; }

		public void Start()
		{
			lock (_lock)
			{
				if (_task != null) return;
				_cancellation = new CancellationTokenSource();
				var token = _cancellation.Token;
				_task = Task.Factory.StartNew(() => Loop(token), token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
			}
		}

		public void Stop()
		{
			Task task;
			lock (_lock)
			{
				if (_task == null) return;
				_cancellation.Cancel();
				task = _task;
				_task = null;
			}
			try
			{
				task.Wait();
			}
			catch (AggregateException)
			{
			}
			NextReportAt = null;
		}

		public void Dispose()
		{
			Stop();
		}

		private void Loop(CancellationToken token)
		{
			var next = GetNext();
			while (!token.IsCancellationRequested)
			{
				NextReportAt = next;
				if (next == DateTime.MaxValue)
				{
					Log.Info("No report is scheduled");
					token.WaitHandle.WaitOne();
					return;
				}
				Log.Info($"Next report at {next}");
				// Short waits, so a clock change is noticed.
				while (DateTime.Now < next)
				{
					var wait = next - DateTime.Now;
					if (token.WaitHandle.WaitOne(wait < LongestWait ? wait : LongestWait)) return;
				}

				// The attempt's time counts as the report time: a success dated by its (older) poll
				// would make the schedule due again at once.
				var attemptAt = DateTime.Now;
				ReportSendingResult result;
				try
				{
					result = _reportsSender.TrySendReport(attemptAt).PreserveStackTrace().GetAwaiter().GetResult();
				}
				catch (Exception ex)
				{
					Log.Error("Report sending failed", ex);
					result = new ReportSendingResult(false, ex.Message, attemptAt);
				}

				if (result == null)
				{
					next = DateTime.Now + NotRunRetry;
					continue;
				}
				if (result.IsSuccess)
					_lastSuccess = attemptAt;
				else
					_lastFailure = attemptAt;
				next = GetNext();
			}
		}

		/// <summary>A schedule that cannot be read (e.g. no reporting settings) never comes due.</summary>
		private DateTime GetNext()
		{
			try
			{
				return _schedule.GetNext(_lastSuccess, _lastFailure);
			}
			catch (Exception ex)
			{
				Log.Error("The reporting schedule cannot be read", ex);
				return DateTime.MaxValue;
			}
		}
	}
}
