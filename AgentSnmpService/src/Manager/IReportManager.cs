using System;
using Agent.Data.CollectedData;
using _valrevel.SnmpReportDto;

namespace Agent.SnmpService.Manager
{
	public interface IReportManager
	{
		/// <summary>The report of the location made from the stored results of the poll.</summary>
		Report GenerateDtoReportUntil(Guid locationId, Poll to);
	}
}
