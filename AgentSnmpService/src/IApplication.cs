/*
 * A Start and Stop pair for running the application as a whole.
 */
namespace Agent.SnmpService
{
	public interface IApplication
	{
		void Start();
		void Stop();
	}
}
