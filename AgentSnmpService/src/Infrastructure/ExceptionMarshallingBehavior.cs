/*
 * Plugs into WCF on both ends of the control channel. On the service it adds an error handler to
 * the channel dispatchers, and on the client it adds a message inspector. The two sides agree
 * through FaultNamespace, which marks the faults whose code carries an exception type's
 * assembly-qualified name.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Agent.Infrastructure
{
	/// <summary>
	/// Carries exceptions across the control pipe: the service turns an exception into a fault
	/// whose code names the exception type, and the client turns such a fault back into that
	/// exception when the type has a (string) or (string, Exception) constructor, else into a
	/// FaultException.
	/// </summary>
	public class ExceptionMarshallingBehavior : IServiceBehavior, IEndpointBehavior
	{
		private const string FaultNamespace = "urn:agent:exception";

		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
				channelDispatcher.ErrorHandlers.Add(new MarshallingErrorHandler());
		}

		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
			clientRuntime.MessageInspectors.Add(new UnmarshallingInspector());
		}

		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
		{
			endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(new MarshallingErrorHandler());
		}

		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
		{
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
		}

		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{
		}

		public void Validate(ServiceEndpoint endpoint)
		{
		}

		private class MarshallingErrorHandler : IErrorHandler
		{
			public bool HandleError(Exception error)
			{
				// Returning false leaves the rest of error processing to WCF; this handler only
				// shapes the fault sent back.
				return false;
			}

			public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
			{
				// A FaultException is already a fault the client understands, so it passes through
				// unchanged.
				if (error is FaultException) return;
				// The assembly-qualified name lets the client load the same type with
				// Type.GetType.
				var code = new FaultCode(error.GetType().AssemblyQualifiedName, FaultNamespace);
				fault = Message.CreateMessage(version, MessageFault.CreateFault(code, error.Message), null);
			}
		}

		private class UnmarshallingInspector : IClientMessageInspector
		{
			public object BeforeSendRequest(ref Message request, IClientChannel channel)
			{
				return null;
			}

			public void AfterReceiveReply(ref Message reply, object correlationState)
			{
				if (!reply.IsFault) return;
				// A message can be read only once, so it is buffered: one copy goes back as the
				// reply and another is read into the fault.
				var buffer = reply.CreateBufferedCopy(int.MaxValue);
				reply = buffer.CreateMessage();
				var fault = MessageFault.CreateFault(buffer.CreateMessage(), int.MaxValue);
				// Faults without this namespace, such as a FaultException thrown by the service,
				// reach the caller as usual.
				if (fault.Code.Namespace != FaultNamespace) return;
				var message = fault.Reason.GetMatchingTranslation().Text;
				var type = Type.GetType(fault.Code.Name, false);
				if (type != null && typeof(Exception).IsAssignableFrom(type))
				{
					// The (string) constructor wins when both exist.
					// CannotConnectToTheServerException has only (string, Exception) of the two,
					// so it is rebuilt with the message and a null inner exception.
					if (type.GetConstructor(new[] { typeof(string) }) != null)
						throw (Exception)Activator.CreateInstance(type, message);
					if (type.GetConstructor(new[] { typeof(string), typeof(Exception) }) != null)
						throw (Exception)Activator.CreateInstance(type, message, null);
				}
				// A type that cannot be loaded, is not an exception, or lacks both constructors
				// becomes a FaultException.
				throw new FaultException(fault);
			}
		}
	}
}
