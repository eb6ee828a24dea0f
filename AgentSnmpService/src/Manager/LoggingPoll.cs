/*
 * Records a polling run as a row of Polls. The constructor inserts the start time and keeps the
 * new row's id; Complete or Cancel then stamp the finish time. Times are DateTime.Now ticks, so
 * they are local time.
 */
using System;
using System.Reflection;
using log4net;

namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// A polling run kept as a row of Polls; only a completed poll is reported.
	/// </summary>
	public class LoggingPoll : IPoll
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IDatabase _database;

		public LoggingPoll(IDatabase database)
		{
			_database = database;
			Id = database.Use(connection => connection.Insert("INSERT INTO Polls (StartedAt) VALUES (@p0)", DateTime.Now.Ticks));
			Log.Info($"Poll {Id} started");
		}

		public long? Id { get; }

		public void Complete()
		{
			_database.Use(connection => connection.Execute("UPDATE Polls SET FinishedAt = @p0 WHERE Id = @p1", DateTime.Now.Ticks, Id));
			Log.Info($"Poll {Id} completed");
		}

		public void Cancel()
		{
			// A cancelled row also gets FinishedAt, so it differs from a completed one only by the
			// Cancelled flag.
			_database.Use(connection => connection.Execute("UPDATE Polls SET FinishedAt = @p0, Cancelled = 1 WHERE Id = @p1", DateTime.Now.Ticks, Id));
			Log.Info($"Poll {Id} cancelled");
		}
	}
}
