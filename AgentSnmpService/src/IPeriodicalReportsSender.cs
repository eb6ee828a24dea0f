/*
 * Starts and stops sending reports on their schedule, as a pair.
 */
namespace Agent.SnmpService
{
	public interface IPeriodicalReportsSender
	{
		void Start();

		void Stop();
	}
}
