/*
 * Forwards agent configuration calls to a WCF channel for IAgentConfigService: location settings,
 * poll task readers, vendor names, report uploads and auto-update start and end notices. Every
 * member passes its arguments straight to the base ClientBase's Channel and returns the result
 * unchanged, so faults and timeouts surface from the channel call itself. The constructors only
 * choose how the endpoint is found: the default configuration, a named endpoint with or without an
 * address override, or an explicit binding and address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using Server.Data;
using Server.Data.Dto;
using Server.Data.PollTasks;
using Shared.Interfaces;
using _valrevel.SnmpReportDto;

namespace Agent.SnmpService.Remote
{
    [DebuggerStepThrough]
    public class AgentConfigServiceClient : ClientBase<IAgentConfigService>, IAgentConfigService
    {
        public AgentConfigServiceClient()
        {
        }

        public AgentConfigServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public AgentConfigServiceClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public AgentConfigServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public AgentConfigServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public LocationDto GetLocationSettings(Guid location)
        {
            return Channel.GetLocationSettings(location);
        }

        /// <summary>
        /// The nullable dataCollectorId is passed through as given, including null.
        /// </summary>
        public List<PollTaskDefinition> GetReadersFor(string printerKey, string sysObjectId, string agentVersion, Guid? dataCollectorId)
        {
            return Channel.GetReadersFor(printerKey, sysObjectId, agentVersion, dataCollectorId);
        }

        public Dictionary<string, string> GetVendors()
        {
            return Channel.GetVendors();
        }

        public void UploadLocationReport(Guid location, ReportData report)
        {
            Channel.UploadLocationReport(location, report);
        }

        public void UploadLocationDtoReport(Guid location, Report report)
        {
            Channel.UploadLocationDtoReport(location, report);
        }

        [Obsolete]
        public void UploadLocationPrinterModels(IList<PrinterModel> discoveredPrinterModels)
        {
            Channel.UploadLocationPrinterModels(discoveredPrinterModels);
        }

        /// <summary>
        /// AutoUpdateStarted and AutoUpdateFinished are separate calls, and this client keeps no
        /// state linking them, so pairing them is up to the caller.
        /// </summary>
        public void AutoUpdateStarted(Guid location)
        {
            Channel.AutoUpdateStarted(location);
        }

        public void AutoUpdateFinished(Guid location)
        {
            Channel.AutoUpdateFinished(location);
        }
    }
}
