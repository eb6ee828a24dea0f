/*
 * Hosts Remote.AgentControlService over WCF, exposing IAgentControlInterface on a named pipe and a
 * metadata exchange endpoint at the configured base address plus "/mex". The public constructor
 * builds an unsecured named-pipe binding; the protected one checks its arguments and assembles the
 * host once. Open logs the base addresses and starts listening, while Close and Dispose shut the
 * host down according to its state.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Agent.AutoUpdater;
using Agent.Data.Remote;
using Agent.Infrastructure;
using log4net;

namespace Agent.SnmpService
{
	public class AgentControlServiceHost : IServiceHost
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private static readonly string BaseAddress = SystemSettings.ControlServiceBaseAddress;

		private readonly ServiceHost _serviceHost;

		/// <summary>
		/// Buffer pool is 4 MB (4 × 1048576), and both the largest buffer and the largest received
		/// message are 2 MB (2 × 1048576).
		/// </summary>
		public AgentControlServiceHost(IServiceBehavior serviceBehavior)
			: this(new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
			       {
				       MaxBufferPoolSize = 4194304L,
				       MaxBufferSize = 2097152,
				       MaxReceivedMessageSize = 2097152L
			       }, new Uri(BaseAddress), serviceBehavior)
		{
		}

		protected AgentControlServiceHost(Binding binding, Uri endpointUri, IServiceBehavior serviceBehavior)
		{
			if(binding == null)
				throw new ArgumentNullException("binding");
			if(endpointUri == null)
				throw new ArgumentNullException("endpointUri");
			if(serviceBehavior == null)
				throw new ArgumentNullException("serviceBehavior");

			// The host is built here but stays in the Created state until Open is called.
			_serviceHost = CreateControlServiceHost(binding, endpointUri, serviceBehavior);
		}

		private static ServiceHost CreateControlServiceHost(Binding binding, Uri endpointUri, IServiceBehavior serviceBehavior)
		{
			var baseAddress = new Uri(BaseAddress);
			var serviceHost = new ServiceHost(typeof (Remote.AgentControlService), baseAddress);
			// The caller's behavior is added before the others and takes part in the host's setup
			// when it opens.
			serviceHost.Description.Behaviors.Add(serviceBehavior);
			var metadataBehavior = serviceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
			// Opening a host that has an IMetadataExchange endpoint fails without a
			// ServiceMetadataBehavior, so one is added when none is already present.
			if(metadataBehavior == null)
			{
				metadataBehavior = new ServiceMetadataBehavior();
				serviceHost.Description.Behaviors.Add(metadataBehavior);
			}
			serviceHost.Description.Behaviors.Add(new ExceptionMarshallingBehavior());
			serviceHost.Description.Behaviors.Add(new Remote.Log4NetLoggingBehavior());
			var endpoint = serviceHost.AddServiceEndpoint(typeof (IAgentControlInterface), binding, endpointUri);
			// The resolver and object-graph limit apply only to operations of
			// IAgentControlInterface, not to the mex endpoint.
			endpoint.SetContractResolver(new WcfSharedTypeResolver());
			endpoint.SetMaxItemsInObjectGraph(int.MaxValue);
			serviceHost.AddServiceEndpoint(typeof (IMetadataExchange), MetadataExchangeBindings.CreateMexNamedPipeBinding(), BaseAddress + "/mex");
			return serviceHost;
		}

		public void Open()
		{
			Log.Info(String.Format("Starting listening at {0}", String.Join(", ", _serviceHost.BaseAddresses.Select(x => x.ToString()))));
			_serviceHost.Open();
		}

		public void Close()
		{
			// Closes only from the Opened state, because closing a faulted host throws; a faulted
			// host is aborted instead. This lets Dispose be called after Close without error.
			if(_serviceHost.State == CommunicationState.Opened)
				_serviceHost.Close();
			else if(_serviceHost.State == CommunicationState.Faulted)
				_serviceHost.Abort();
		}

		/// <summary>
		/// Delegates to Close, so a host that was never opened or is already closed is left
		/// untouched.
		/// </summary>
		public void Dispose()
		{
			Close();
		}
	}
}
