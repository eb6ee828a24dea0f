using System;
using System.Linq;
using System.Reflection;
using Agent.Data.CollectedData;
using _valrevel.SnmpReportDto;

namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// Builds the server's report from the stored results of one poll: each polled printer with its
	/// identity and every counter (long? meter of PrinterPollResult) that holds a value.
	/// </summary>
	public class ViewerReportBuilder
	{
		/// <summary>
		/// This list is computed once per process. Every public readable long? property except the
		/// three ids becomes a counter, keyed by its name, so a new long? property is reported
		/// without further change.
		/// </summary>
		private static readonly PropertyInfo[] Meters = typeof(PrinterPollResult)
			.GetProperties(BindingFlags.Public | BindingFlags.Instance)
			.Where(property => property.PropertyType == typeof(long?) && property.CanRead && property.Name != nameof(PrinterPollResult.Id)
				&& property.Name != nameof(PrinterPollResult.DiscoveryId) && property.Name != nameof(PrinterPollResult.PollId))
			.ToArray();

		private readonly IPollingStorage _pollingStorage;

		public ViewerReportBuilder(IPollingStorage pollingStorage)
		{
			_pollingStorage = pollingStorage;
		}

		public Report GenerateReport(Guid locationId, Poll poll)
		{
			// A poll without a ReportDate is reported as made now.
			return new Report
			{
				LocationId = locationId,
				ReportDate = poll.ReportDate ?? DateTime.Now,
				Printers = _pollingStorage.GetResults(poll).Select(ToReportPrinter).ToList()
			};
		}

		private static ReportPrinter ToReportPrinter(PrinterPollResult result)
		{
			// A null MacAddress throws. An empty one is sent as null. Bytes 0A 0B 0C 0D 0E 0F
			// become "0A-0B-0C-0D-0E-0F".
			var mac = result.MacAddress.GetAddressBytes();
			var printer = new ReportPrinter
			{
				IpAddress = result.IpAddress?.ToString(),
				MacAddress = mac.Length == 0 ? null : string.Join("-", mac.Select(b => b.ToString("X2"))),
				SysObjectId = result.SysObjectId,
				Model = result.Model,
				SerialNumber = result.SerialNumber
			};
			foreach (var meter in Meters)
			{
				var value = (long?)meter.GetValue(result);
				// Meters without a value are left out, not sent as zero.
				if (value.HasValue)
					printer.Counters[meter.Name] = value.Value;
			}
			return printer;
		}
	}
}
