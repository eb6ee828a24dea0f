/*
 * A periodical-reports sender whose Start and Stop do nothing.
 */
namespace Agent.SnmpService
{
	public class NoAutomaticReports : IPeriodicalReportsSender
	{
		public void Start()
		{
		}

		public void Stop()
		{
		}
	}
}
