using System;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using log4net;

namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// Opens (and on first use creates) Agent.db in the data directory with its schema. Poll
	/// results keep their queried fields as columns and the rest serialized in Data; times are
	/// kept as ticks.
	/// </summary>
	public class SQLiteDatabase : IDatabase
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private const string Schema = @"
CREATE TABLE IF NOT EXISTS Discoveries (Id INTEGER PRIMARY KEY AUTOINCREMENT, StartedAt INTEGER NOT NULL, FinishedAt INTEGER);
CREATE TABLE IF NOT EXISTS DiscoveredPrinters (Id INTEGER PRIMARY KEY AUTOINCREMENT, DiscoveryId INTEGER, IpAddress TEXT NOT NULL, Community TEXT,
  MacAddress BLOB, SysObjectId TEXT, PrinterKey TEXT, Description TEXT, DiscoveryTime INTEGER NOT NULL, IsHidden INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS Polls (Id INTEGER PRIMARY KEY AUTOINCREMENT, StartedAt INTEGER NOT NULL, FinishedAt INTEGER, Cancelled INTEGER NOT NULL DEFAULT 0,
  IsSent INTEGER NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS PollResults (Id INTEGER PRIMARY KEY AUTOINCREMENT, PollId INTEGER NOT NULL, DiscoveredPrinterId INTEGER NOT NULL,
  IpAddress TEXT NOT NULL, MacAddress BLOB, PolledAt INTEGER NOT NULL, Data TEXT NOT NULL);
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
				_connection.Execute(Schema);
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
			Use(connection => connection.Execute("DELETE FROM MeterEvents; DELETE FROM PollResults; DELETE FROM Polls; DELETE FROM DiscoveredPrinters; DELETE FROM Discoveries;"));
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
	}
}

namespace Agent.SnmpService.Manager
{
	using System.Collections.Generic;

	/// <summary>
	/// Commands whose values go in as the parameters @p0, @p1, ... in order.
	/// </summary>
	static class SQLiteCommandExtensions
	{
		public static int Execute(this SQLiteConnection connection, string sql, params object[] values)
		{
			using (var command = Command(connection, sql, values))
				return command.ExecuteNonQuery();
		}

		public static long Insert(this SQLiteConnection connection, string sql, params object[] values)
		{
			connection.Execute(sql, values);
			return connection.LastInsertRowId;
		}

		public static List<T> Query<T>(this SQLiteConnection connection, string sql, Func<SQLiteDataReader, T> read, params object[] values)
		{
			var rows = new List<T>();
			using (var command = Command(connection, sql, values))
			using (var reader = command.ExecuteReader())
			{
				while (reader.Read())
					rows.Add(read(reader));
			}
			return rows;
		}

		private static SQLiteCommand Command(SQLiteConnection connection, string sql, object[] values)
		{
			var command = new SQLiteCommand(sql, connection);
			for (var i = 0; i < values.Length; i++)
				command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
			return command;
		}
	}
}
