using System;
using System.Reflection;
using log4net;

namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// A discovery run kept as a row of Discoveries from its creation to Complete.
	/// </summary>
	public class LoggingDiscovery : IDiscovery
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly IDatabase _database;

		public LoggingDiscovery(IDatabase database)
		{
			_database = database;
			Id = database.Use(connection => connection.Insert("INSERT INTO Discoveries (StartedAt) VALUES (@p0)", DateTime.Now.Ticks));
			Log.Info($"Discovery {Id} started");
		}

		public long? Id { get; }

		public void Complete()
		{
			_database.Use(connection => connection.Execute("UPDATE Discoveries SET FinishedAt = @p0 WHERE Id = @p1", DateTime.Now.Ticks, Id));
			Log.Info($"Discovery {Id} completed");
		}
	}
}
