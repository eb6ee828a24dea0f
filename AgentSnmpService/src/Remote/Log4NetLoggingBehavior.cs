using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using log4net;

namespace Agent.SnmpService.Remote
{
	/// <summary>
	/// Logs every exception that an operation of the control service throws.
	/// </summary>
	public class Log4NetLoggingBehavior : IServiceBehavior, IErrorHandler
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			// The handler joins every channel dispatcher, so errors from all endpoints are logged.
			foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
				channelDispatcher.ErrorHandlers.Add(this);
		}

		public bool HandleError(Exception error)
		{
			Log.Error("Control service operation failed", error);
			// Returning false leaves WCF's default handling of the error in place; the error is
			// only logged.
			return false;
		}

		/// <summary>
		/// The fault is left as WCF built it.
		/// </summary>
		public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
		{
		}

		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
		{
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
		}
	}
}
