using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

namespace Agent.SnmpService.Manager
{
	using Agent.Data.CollectedData;

	/// <summary>
	/// Poll results keep their address, MAC and poll as columns and the rest as their data
	/// contract XML.
	/// </summary>
	public class SQLitePollingStorage : IPollingStorage
	{
		private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(PrinterPollResult));

		private readonly IDatabase _database;

		public SQLitePollingStorage(IDatabase database)
		{
			_database = database;
		}

		/// <summary>
		/// Without a MAC the address alone finds the result.
		/// </summary>
		public PrinterPollResult GetLastPolled(IPAddress ip, byte[] macAddress)
		{
			// An empty MAC counts as no MAC, so the address alone decides. Save stores an empty
			// MAC as null in the same way.
			var mac = macAddress == null || macAddress.Length == 0 ? null : macAddress;
			// When several results match, the newest row wins. Null when none matches.
			return _database.Use(connection => connection.Query("SELECT Id, PollId, Data FROM PollResults WHERE IpAddress = @p0 AND (@p1 IS NULL OR MacAddress = @p1) " +
				"ORDER BY Id DESC LIMIT 1", Read, ip.ToString(), mac)).FirstOrDefault();
		}

		public void Save(IPoll poll, PrinterPollResult result, IEnumerable<MeterEvent> events)
		{
			string data;
			using (var stream = new MemoryStream())
			{
				Serializer.WriteObject(stream, result);
				// The XML is stored as UTF-8 text, and Read decodes it with the same encoding.
				data = Encoding.UTF8.GetString(stream.ToArray());
			}
			// A null MacAddress throws here, before anything is written.
			var mac = result.MacAddress.GetAddressBytes();
			_database.Use(connection =>
			{
				// The result row and its event rows commit together. An exception before Commit
				// disposes the transaction uncommitted, so none of them is kept.
				using (var transaction = connection.BeginTransaction())
				{
					// A result without a discovery is stored with DiscoveredPrinterId 0. PolledAt
					// holds local-time ticks.
					result.Id = connection.Insert("INSERT INTO PollResults (PollId, DiscoveredPrinterId, IpAddress, MacAddress, PolledAt, Data) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
						poll.Id, result.DiscoveryId ?? 0, result.IpAddress.ToString(), mac.Length == 0 ? null : mac, DateTime.Now.Ticks, data);
					result.PollId = poll.Id;
					// Null events write no event rows.
					foreach (var meterEvent in events ?? Enumerable.Empty<MeterEvent>())
						connection.Execute("INSERT INTO MeterEvents (PollResultId, Type, Status, Oid, Name, Details) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
							result.Id, meterEvent.Type, (int)meterEvent.Status, meterEvent.Oid, meterEvent.Name, meterEvent.Details);
					transaction.Commit();
				}
				return result.Id;
			});
		}

		public List<MeterEvent> GetEvents(long pollResultId)
		{
			return _database.Use(connection => connection.Query("SELECT Type, Status, Oid, Name, Details FROM MeterEvents WHERE PollResultId = @p0 ORDER BY Id",
				reader => new MeterEvent
				{
					Type = reader.Get<string>("Type"),
					Status = reader.Get<MeterStatus>("Status"),
					Oid = reader.Get<string>("Oid"),
					Name = reader.Get<string>("Name"),
					Details = reader.Get<string>("Details")
				}, pollResultId));
		}

		/// <summary>
		/// Only a poll newer than every sent poll counts; its ReportDate is when it completed.
		/// </summary>
		public Poll GetLastPollBefore(DateTime date)
		{
			// Dates compare as ticks against FinishedAt. With polls 1 to 5 sent and polls 6 and 7
			// finished before the date, poll 7 is returned. If no finished poll comes after the
			// last sent one, the result is null.
			return _database.Use(connection => connection.Query("SELECT Id, FinishedAt FROM Polls WHERE Cancelled = 0 AND FinishedAt IS NOT NULL AND FinishedAt <= @p0 " +
				"AND Id > IFNULL((SELECT MAX(Id) FROM Polls WHERE IsSent = 1), 0) ORDER BY Id DESC LIMIT 1",
				reader => new Poll { Id = reader.Get<long>("Id"), ReportDate = new DateTime(reader.Get<long>("FinishedAt")) }, date.Ticks)).FirstOrDefault();
		}

		public List<PrinterPollResult> GetResults(Poll poll)
		{
			return _database.Use(connection => connection.Query("SELECT Id, PollId, Data FROM PollResults WHERE PollId = @p0 ORDER BY Id", Read, poll.Id));
		}

		public void MarkAsSent(Poll poll)
		{
			// Every poll up to this Id is marked, including older ones never reported, so
			// GetLastPollBefore never offers them again.
			_database.Use(connection => connection.Execute("UPDATE Polls SET IsSent = 1 WHERE Id <= @p0", poll.Id));
		}

		/// <summary>
		/// Only Id and PollId come from columns. Every other member is as it was serialized.
		/// </summary>
		private static PrinterPollResult Read(SQLiteDataReader reader)
		{
			using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(reader.Get<string>("Data"))))
			{
				var result = (PrinterPollResult)Serializer.ReadObject(stream);
				result.Id = reader.Get<long>("Id");
				result.PollId = reader.Get<long>("PollId");
				return result;
			}
		}
	}
}
