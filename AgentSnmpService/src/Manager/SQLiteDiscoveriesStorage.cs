using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Net;

namespace Agent.SnmpService.Manager
{
	using Agent.Data.CollectedData;

	public class SQLiteDiscoveriesStorage : IDiscoveriesStorage
	{
		private const string Columns = "Id, IpAddress, Community, MacAddress, SysObjectId, PrinterKey, Description, DiscoveryTime, IsHidden";

		private readonly IDatabase _database;

		public SQLiteDiscoveriesStorage(IDatabase database)
		{
			_database = database;
		}

		public DiscoveredPrinter GetPrinter(IPAddress ip)
		{
			// Rows may share an address: the newest row (highest Id) is returned, hidden or not.
			// The result is null when no row has the address.
			return _database.Use(connection => connection.Query($"SELECT {Columns} FROM DiscoveredPrinters WHERE IpAddress = @p0 ORDER BY Id DESC LIMIT 1",
				Read, ip.ToString())).FirstOrDefault();
		}

		public void Save(DiscoveredPrinter printer, IDiscovery discovery)
		{
			// Saving makes the printer visible again. The UPDATE sets IsHidden = 0 in the row to
			// match.
			printer.IsHidden = false;
			// Id stays last so the insert can drop it with Take(8). Both statements share
			// @p0..@p7.
			var values = new object[] { discovery.Id, printer.IpAddress.ToString(), printer.Community, printer.MacAddressData, printer.SysObjectId,
				printer.PrinterKey, printer.Description, printer.DiscoveryTime.Ticks, printer.Id };
			_database.Use(connection =>
			{
				if (printer.Id.HasValue)
					return connection.Execute("UPDATE DiscoveredPrinters SET DiscoveryId = @p0, IpAddress = @p1, Community = @p2, MacAddress = @p3, SysObjectId = @p4, " +
						"PrinterKey = @p5, Description = @p6, DiscoveryTime = @p7, IsHidden = 0 WHERE Id = @p8", values);
				// A printer without an Id gets a new row, and its Id is taken from the insert so
				// that a later Save updates that row. The insert does not name IsHidden.
				printer.Id = connection.Insert("INSERT INTO DiscoveredPrinters (DiscoveryId, IpAddress, Community, MacAddress, SysObjectId, PrinterKey, " +
					"Description, DiscoveryTime) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", values.Take(8).ToArray());
				return 1;
			});
		}

		public void HideOutOfRangePrinters(DiscoveryIpPool ipPool)
		{
			// Each printer outside the pool is hidden with its own statement. Nothing runs when
			// every visible printer is in the pool.
			foreach (var printer in GetVisibleDiscoveries().Where(p => !ipPool.Contain(p.IpAddress)))
				_database.Use(connection => connection.Execute("UPDATE DiscoveredPrinters SET IsHidden = 1 WHERE Id = @p0", printer.Id));
		}

		public void HideOldDiscoveries(IDiscovery discovery, string community, string[] communities)
		{
			// A printer found with another asked community waits for that community's pass.
			var asked = string.Join(", ", communities.Select((c, i) => "@p" + (i + 2)));
			// Rows written by this discovery are kept, and a null DiscoveryId counts as 0. A null
			// Community matches neither test, so such rows are never hidden here. With communities
			// {"a", "b"} and community "a", the parameters are @p0 = discovery id, @p1 = "a", @p2
			// = "a" and @p3 = "b".
			_database.Use(connection => connection.Execute("UPDATE DiscoveredPrinters SET IsHidden = 1 WHERE IsHidden = 0 AND " +
				$"IFNULL(DiscoveryId, 0) <> @p0 AND (Community = @p1 OR Community NOT IN ({asked}))",
				new object[] { discovery.Id, community }.Concat(communities).ToArray()));
		}

		public List<DiscoveredPrinter> GetVisibleDiscoveries()
		{
			// Oldest first, by Id.
			return _database.Use(connection => connection.Query($"SELECT {Columns} FROM DiscoveredPrinters WHERE IsHidden = 0 ORDER BY Id", Read));
		}

		/// <summary>
		/// DiscoveryTime is stored as DateTime ticks, so its Kind is lost and comes back
		/// Unspecified.
		/// </summary>
		private static DiscoveredPrinter Read(SQLiteDataReader reader)
		{
			return new DiscoveredPrinter(IPAddress.Parse(reader.Get<string>("IpAddress")), reader.Get<string>("Community"))
			{
				Id = reader.Get<long>("Id"),
				MacAddressData = reader.Get<byte[]>("MacAddress"),
				SysObjectId = reader.Get<string>("SysObjectId"),
				PrinterKey = reader.Get<string>("PrinterKey"),
				Description = reader.Get<string>("Description"),
				DiscoveryTime = new DateTime(reader.Get<long>("DiscoveryTime")),
				IsHidden = reader.Get<long>("IsHidden") != 0
			};
		}
	}
}
