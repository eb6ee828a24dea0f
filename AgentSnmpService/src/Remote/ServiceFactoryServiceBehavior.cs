using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Agent.SnmpService.Remote
{
	/// <summary>
	/// Lets the host create service instances through the given provider factory instead of the
	/// service type's default constructor; the optional error handler joins every dispatcher.
	/// </summary>
	public class ServiceFactoryServiceBehavior : IServiceBehavior
	{
		private readonly Func<Type, IInstanceProvider> _instanceProviderFactory;
		private readonly IErrorHandler _errorHandler;

		public ServiceFactoryServiceBehavior(Func<Type, IInstanceProvider> instanceProviderFactory, IErrorHandler errorHandler)
		{
			_instanceProviderFactory = instanceProviderFactory;
			_errorHandler = errorHandler;
		}

		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
			{
				// Without an error handler, only the instance provider is installed.
				if (_errorHandler != null)
					channelDispatcher.ErrorHandlers.Add(_errorHandler);
				foreach (var endpointDispatcher in channelDispatcher.Endpoints)
				{
					// System endpoints, such as metadata, keep their own provider. The factory is
					// called once per other endpoint, so each endpoint gets its own provider.
					if (!endpointDispatcher.IsSystemEndpoint)
						endpointDispatcher.DispatchRuntime.InstanceProvider = _instanceProviderFactory(serviceDescription.ServiceType);
				}
			}
		}

		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
		{
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
		}
	}
}
