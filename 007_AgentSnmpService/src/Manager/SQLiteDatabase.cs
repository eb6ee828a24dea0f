using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using log4net;

namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// Opens (and on first use creates) Agent.db in the data directory with its schema. Poll
	/// results keep their queried fields as columns and the rest serialized in Data.
	/// </summary>
	public class SQLiteDatabase : IDatabase
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private const string Schema = @"
CREATE TABLE IF NOT EXISTS Discoveries (Id INTEGER PRIMARY KEY AUTOINCREMENT, StartedAt TEXT NOT NULL, FinishedAt TEXT, Cancelled INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS DiscoveredPrinters (Id INTEGER PRIMARY KEY AUTOINCREMENT, DiscoveryId INTEGER, IpAddress TEXT NOT NULL, Community TEXT,
  MacAddress BLOB, SysObjectId TEXT, PrinterKey TEXT, Description TEXT, DiscoveryTime TEXT NOT NULL, IsHidden INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS Polls (Id INTEGER PRIMARY KEY AUTOINCREMENT, StartedAt TEXT NOT NULL, FinishedAt TEXT, Cancelled INTEGER NOT NULL DEFAULT 0,
  ReportDate TEXT, IsSent INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS PollResults (Id INTEGER PRIMARY KEY AUTOINCREMENT, PollId INTEGER NOT NULL, DiscoveredPrinterId INTEGER NOT NULL,
  IpAddress TEXT NOT NULL, MacAddress BLOB, PolledAt TEXT NOT NULL, Data TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS MeterEvents (Id INTEGER PRIMARY KEY AUTOINCREMENT, PollResultId INTEGER NOT NULL, Type TEXT, Status INTEGER NOT NULL,
  Oid TEXT, Name TEXT, Details TEXT);
CREATE INDEX IF NOT EXISTS PollResultsByPrinter ON PollResults (IpAddress, MacAddress);";

		private readonly object _lock = new object();
		private SQLiteConnection _connection;

		public SQLiteDatabase(string dataDirectory)
		{
			FilePath = Path.Combine(dataDirectory, "Agent.db");
		}

		public string FilePath { get; }

		public void Open()
		{
			lock (_lock)
			{
				if (_connection != null) return;
				Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
				Log.Info($"Opening database {FilePath}");
				_connection = new SQLiteConnection($"Data Source={FilePath}");
				_connection.Open();
				Execute(Schema);
			}
		}

		public void Close()
		{
			lock (_lock)
			{
				_connection?.Dispose();
				_connection = null;
			}
		}

		public void Cleanup()
		{
			Log.Info("Removing the collected data");
			Use(connection => Execute("DELETE FROM MeterEvents; DELETE FROM PollResults; DELETE FROM Polls; DELETE FROM DiscoveredPrinters; DELETE FROM Discoveries;"));
		}

		public T Use<T>(Func<SQLiteConnection, T> action)
		{
			lock (_lock)
			{
				if (_connection == null)
					throw new InvalidOperationException("The database is not open");
				return action(_connection);
			}
		}

		private int Execute(string sql)
		{
			using (var command = new SQLiteCommand(sql, _connection))
				return command.ExecuteNonQuery();
		}
	}
}
