/*
 * Exposes one caller-supplied IAgentControlInterface object through AgentControlServiceHost, so
 * every incoming call is served by that same object. Start creates and opens a new host, and Stop
 * closes it.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Agent.SnmpService.Remote;
using Agent.Data.Remote;

namespace Agent.SnmpService
{
	public class NamedPipeAgentControlPanel : IAgentControlPanel
	{
		private readonly IAgentControlInterface _agentControlInterface;
		private AgentControlServiceHost _host;

		public NamedPipeAgentControlPanel(IAgentControlInterface agentControlInterface)
		{
			_agentControlInterface = agentControlInterface;
		}

		public void Start()
		{
			// Whatever type is requested, the provider returns the object given to this panel's
			// constructor.
			_host = new AgentControlServiceHost(new ServiceFactoryServiceBehavior(type => new SingletoneProvider(_agentControlInterface), null));
			_host.Open();
		}

		public void Stop()
		{
			// Calling Stop before Start throws, because _host is still null.
			_host.Close();
		}

		private class SingletoneProvider : IInstanceProvider
		{
			private readonly IAgentControlInterface _agentControlInterface;

			public SingletoneProvider(IAgentControlInterface agentControlInterface)
			{
				_agentControlInterface = agentControlInterface;
			}

			public object GetInstance(System.ServiceModel.InstanceContext instanceContext)
			{
				return _agentControlInterface;
			}

			public object GetInstance(System.ServiceModel.InstanceContext instanceContext, Message message)
			{
				return _agentControlInterface;
			}

			/// <summary>
			/// Nothing is released, because the object belongs to whoever created the panel and
			/// outlives each call.
			/// </summary>
			public void ReleaseInstance(System.ServiceModel.InstanceContext instanceContext, object instance)
			{}
		}
	}
}
