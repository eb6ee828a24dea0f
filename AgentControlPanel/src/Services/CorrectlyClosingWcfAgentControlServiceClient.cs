/*
 * Wraps a local control service, reached over a named pipe, behind the same interface that service
 * exposes, so callers use it like a local object. Every interface method hands a lambda to
 * UseServiceClient, which builds and opens a fresh DuplexChannelFactory, makes one channel, runs
 * the call, and then closes the factory. No connection outlives a single call; the only shared
 * state is the callback object and the base address, both fixed at construction. Any failure
 * aborts the factory, and an unreachable endpoint is reported as
 * AgentControlServiceIsNotAvailableException.
 */
using Agent.AutoUpdater;
using Agent.Data.CollectedData;
using Agent.Data.Remote;
using Agent.Infrastructure;
using Agent.SnmpService;
using log4net;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.ServiceModel;

namespace Agent.ControlPanel.Services
{
	public class CorrectlyClosingWcfAgentControlServiceClient : IAgentControlInterface
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		/// <summary>
		/// Passed to every channel factory as the duplex callback target, so messages the service
		/// pushes back during a call arrive here.
		/// </summary>
		private readonly IAgentStatusCallback _statusCallback;
		/// <summary>
		/// Read once from SystemSettings when the instance is built; later changes to the setting
		/// do not reach an existing client.
		/// </summary>
		private readonly string _baseAddress = SystemSettings.ControlServiceBaseAddress;

		public CorrectlyClosingWcfAgentControlServiceClient(IAgentStatusCallback statusCallback)
		{
			this._statusCallback = statusCallback;
		}

		/// <summary>
		/// Builds the pipe binding with no transport security and quotas raised so large replies,
		/// such as full device lists, are not rejected. ReceiveTimeout is ten minutes.
		/// </summary>
		protected NetNamedPipeBinding CreateBinding()
		{
			// MaxBufferSize and MaxReceivedMessageSize are both 2147483647 (int.MaxValue); WCF
			// requires them to match when the transfer mode is buffered.
			var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
			{
				MaxBufferPoolSize = 2147483647,
				MaxBufferSize = int.MaxValue,
				MaxReceivedMessageSize = 2147483647L,
				ReceiveTimeout = TimeSpan.FromMinutes(10),
				ReaderQuotas =
				{
					MaxDepth = 32, //default is 32, 
					MaxStringContentLength = int.MaxValue, // default is 8192
					MaxArrayLength = int.MaxValue, //default is 16384
					MaxBytesPerRead = int.MaxValue, // default is 4096
					MaxNameTableCharCount = int.MaxValue, // default is 16384
				},
			};
			return binding;
		}

		/// <summary>
		/// Returns an already opened factory; the caller owns it and must Close or Abort it.
		/// </summary>
		private DuplexChannelFactory<IAgentControlInterface> CreateChannelFactory()
		{
			var channelFactory = new DuplexChannelFactory<IAgentControlInterface>(this._statusCallback, CreateBinding(), new EndpointAddress(_baseAddress));
			channelFactory.Endpoint.Behaviors.Add(new ExceptionMarshallingBehavior());
			channelFactory.Endpoint.SetMaxItemsInObjectGraph(Int32.MaxValue);
			// Every factory gets the same marshalling behavior, object graph limit and contract
			// resolver, so each call serializes the same way.
			channelFactory.Endpoint.SetContractResolver(new WcfSharedTypeResolver());
			channelFactory.Open();
			return channelFactory;
		}

		/// <summary>
		/// Turns a void call into the generic form by returning null, so both kinds of call share
		/// one open, close and abort path.
		/// </summary>
		private void UseServiceClient(Action<IAgentControlInterface> action)
		{
			UseServiceClient((client) => { action.Invoke(client); return null as object; });
		}

		/// <summary>
		/// If CreateChannelFactory throws, channelFactory is still null, which is why both catch
		/// blocks use ?. before Abort.
		/// </summary>
		private TResult UseServiceClient<TResult>(Func<IAgentControlInterface, TResult> action)
		{
			DuplexChannelFactory<IAgentControlInterface> channelFactory = null;

			try
			{
				channelFactory = CreateChannelFactory();
				var result = action.Invoke(channelFactory.CreateChannel());
				// Close runs only after the call succeeds. If Close itself throws, the generic
				// catch aborts the factory and rethrows.
				channelFactory.Close();
				return result;
			}
			catch (EndpointNotFoundException e)
			{
				// Abort, not Close, because a faulted factory cannot be closed cleanly. The
				// original exception is kept as the inner exception.
				channelFactory?.Abort();
				throw new AgentControlServiceIsNotAvailableException(e);
			}
			catch (Exception)
			{
				channelFactory?.Abort();
				throw;
			}
		}

		public List<DiscoveredPrinter> GetDiscoveredDevices()
		{
			return UseServiceClient((c) => c.GetDiscoveredDevices());
		}

		public int GetDiscoveredDevicesCount()
		{
			return UseServiceClient((c) => c.GetDiscoveredDevicesCount());
		}

		public PageResult<DiscoveredPrinterWithPoll> GetDiscoveredDevicesWithPollData(int page)
		{
			return UseServiceClient((c) => c.GetDiscoveredDevicesWithPollData(page));
		}

		public PrinterPollResult GetPolledDevice(IPAddress ip, byte[] mcaData)
		{
			return UseServiceClient((c) => c.GetPolledDevice(ip, mcaData));
		}

		public List<MeterEvent> GetEventsFor(long printerPollId)
		{
			return UseServiceClient((c) => c.GetEventsFor(printerPollId));
		}

		public ConfigurationStatus GetConfigurationStatus()
		{
			return UseServiceClient((c) => c.GetConfigurationStatus());
		}

		public bool IsTpEnabled()
		{
			return UseServiceClient((c) => c.IsTpEnabled());
		}

		public ReportingStatus GetReportingStatus()
		{
			return UseServiceClient((c) => c.GetReportingStatus());
		}

		public PeriodicalTaskStatus GetPollingStatus()
		{
			return UseServiceClient((c) => c.GetPollingStatus());
		}

		public PeriodicalTaskStatus GetDiscoveryStatus()
		{
			return UseServiceClient((c) => c.GetDiscoveryStatus());
		}

		public void TriggerDiscovery()
		{
			UseServiceClient((c) => c.TriggerDiscovery());
		}

		public void TriggerPolling()
		{
			UseServiceClient((c) => c.TriggerPolling());
		}

		/// <summary>
		/// waitToFinish is passed through unchanged; this client waits for the reply however long
		/// it takes, up to the binding limits.
		/// </summary>
		public void TriggerReportSending(bool waitToFinish)
		{
			UseServiceClient((c) => c.TriggerReportSending(waitToFinish));
		}

		public AgentSettings GetAgentConfiguration()
		{
			return UseServiceClient((c) => c.GetAgentConfiguration());
		}

		public bool HasUnsentReports()
		{
			return UseServiceClient((c) => c.HasUnsentReports());
		}

		public void TryChangeSettings(AgentSettings settings)
		{
			UseServiceClient((c) => c.TryChangeSettings(settings));
		}

		public LocationInfo ValidateConnection(AgentConnectionSettings settings)
		{
			return UseServiceClient((c) => c.ValidateConnection(settings));
		}

		public void MarkAsConfigured()
		{
			UseServiceClient((c) => c.MarkAsConfigured());
		}
	}
}
