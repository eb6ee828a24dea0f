using System;
using System.Collections.Generic;
using System.Net;
using Agent.Data.CollectedData;

namespace Agent.SnmpService.Manager
{
	public interface IPollingStorage
	{
		/// <summary>The newest result of the printer at the address with that MAC; null if none.</summary>
		PrinterPollResult GetLastPolled(IPAddress ip, byte[] macAddress);

		/// <summary>Saves the result in the poll with its events, and gives the result its id.</summary>
		void Save(IPoll poll, PrinterPollResult result, IEnumerable<MeterEvent> events);

		List<MeterEvent> GetEvents(long pollResultId);

		/// <summary>The newest completed poll before the date that is not sent yet; null if none.</summary>
		Poll GetLastPollBefore(DateTime date);

		List<PrinterPollResult> GetResults(Poll poll);

		/// <summary>Marks the poll, and the polls before it, as sent.</summary>
		void MarkAsSent(Poll poll);
	}
}
