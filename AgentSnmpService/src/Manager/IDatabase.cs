using System;
using System.Data.SQLite;

namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// The agent's SQLite file. Storages run their commands through Use, one at a time.
	/// </summary>
	public interface IDatabase
	{
		void Open();
		void Close();

		/// <summary>
		/// Empties the collected data, e.g. when the agent moves to another location.
		/// </summary>
		void Cleanup();

		T Use<T>(Func<SQLiteConnection, T> action);
	}
}
