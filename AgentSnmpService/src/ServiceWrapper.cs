using System.ServiceProcess;

namespace Agent.SnmpService
{
	/// <summary>
	/// Runs the application as a Windows service.
	/// </summary>
	public class ServiceWrapper : ServiceBase
	{
		private readonly AgentApplication _application;

		public ServiceWrapper(AgentApplication application)
		{
			_application = application;
		}

		protected override void OnStart(string[] args)
		{
			_application.Start();
		}

		protected override void OnStop()
		{
			_application.Stop();
		}
	}
}
