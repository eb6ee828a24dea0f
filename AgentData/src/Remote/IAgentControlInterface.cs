using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using Agent.Data.CollectedData;

namespace Agent.Data.Remote
{
	/// <summary>
	/// The agent service's control contract, called by the control panel over a duplex channel.
	/// </summary>
	[ServiceContract (Namespace = "Agent", CallbackContract = typeof (IAgentStatusCallback))]
	public interface IAgentControlInterface : IReportingWrapper, IDiscoveryWrapper, IPollingWrapper
	{
		[OperationContract]
		List<DiscoveredPrinter> GetDiscoveredDevices ();

		[OperationContract]
		int GetDiscoveredDevicesCount ();

		[OperationContract]
		PageResult<DiscoveredPrinterWithPoll> GetDiscoveredDevicesWithPollData (int page);

		/// <summary>
		/// The last poll result of the printer at ip with the given MAC address bytes; null when none.
		/// </summary>
		[OperationContract]
		PrinterPollResult GetPolledDevice (IPAddress ip, byte[] macAddressData);

		[OperationContract]
		ConfigurationStatus GetConfigurationStatus ();

		/// <summary>
		/// Whether transactional polling is enabled for the location.
		/// </summary>
		[OperationContract]
		bool IsTpEnabled ();

		[OperationContract]
		ReportingStatus GetReportingStatus ();

		[OperationContract]
		PeriodicalTaskStatus GetPollingStatus ();

		[OperationContract]
		void TriggerDiscovery ();

		[OperationContract]
		void TriggerPolling ();

		[OperationContract]
		AgentSettings GetAgentConfiguration ();

		[OperationContract]
		void TryChangeSettings (AgentSettings settings);

		/// <summary>
		/// Looks the location up with the given settings; throws CannotConnectToTheServerException
		/// when the server cannot be reached.
		/// </summary>
		[OperationContract]
		LocationInfo ValidateConnection (AgentConnectionSettings settings);

		[OperationContract]
		void MarkAsConfigured ();
	}

	/// <summary>
	/// The reporting part of the control contract.
	/// </summary>
	[ServiceContract (Namespace = "Agent")]
	public interface IReportingWrapper
	{
		[OperationContract]
		bool HasUnsentReports ();

		/// <summary>
		/// Sends the report now; with waitToFinish the call returns when sending has ended.
		/// </summary>
		[OperationContract]
		void TriggerReportSending (bool waitToFinish);
	}

	/// <summary>
	/// The discovery part of the control contract.
	/// </summary>
	[ServiceContract (Namespace = "Agent")]
	public interface IDiscoveryWrapper
	{
		[OperationContract]
		PeriodicalTaskStatus GetDiscoveryStatus ();
	}

	/// <summary>
	/// The polling part of the control contract.
	/// </summary>
	[ServiceContract (Namespace = "Agent")]
	public interface IPollingWrapper
	{
		/// <summary>
		/// The readings log of one printer poll result.
		/// </summary>
		[OperationContract]
		List<MeterEvent> GetEventsFor (long printerPollId);
	}

	/// <summary>
	/// The callback contract: the service's calls to the panel about report sending and discovery.
	/// It declares the operations of both parts again (new), because Mono's WCF leaves out the
	/// operations of inherited callback interfaces; so call them through an IAgentStatusCallback
	/// reference (e.g. GetCallbackChannel&lt;IAgentStatusCallback&gt;()).
	/// </summary>
	[ServiceContract (Namespace = "Agent")]
	public interface IAgentStatusCallback : IReportSendingCallback, IDiscoveryStatusCallback
	{
		[OperationContract (IsOneWay = true)]
		new void ReportSent (DateTime sentAt, bool isSuccessfull, DateTime nextReportAt);

		[OperationContract (IsOneWay = true)]
		new void StartedSendingReport ();

		[OperationContract (IsOneWay = true)]
		new void DiscoveryStarted (DateTime startedAt);

		[OperationContract (IsOneWay = true)]
		new void DiscoveryEnded (DateTime nextDiscoveryAt, int discoveredDevices);

		[OperationContract (IsOneWay = true)]
		new void DiscoveryProgress (int discoveredDevices);
	}

	/// <summary>
	/// The report-sending part of IAgentStatusCallback (a plain interface; the contract is IAgentStatusCallback).
	/// </summary>
	public interface IReportSendingCallback
	{
		void ReportSent (DateTime sentAt, bool isSuccessfull, DateTime nextReportAt);

		void StartedSendingReport ();
	}

	/// <summary>
	/// The discovery part of IAgentStatusCallback (a plain interface; the contract is IAgentStatusCallback).
	/// </summary>
	public interface IDiscoveryStatusCallback
	{
		void DiscoveryStarted (DateTime startedAt);

		void DiscoveryEnded (DateTime nextDiscoveryAt, int discoveredDevices);

		/// <summary>
		/// Count of devices found so far.
		/// </summary>
		void DiscoveryProgress (int discoveredDevices);
	}
}
