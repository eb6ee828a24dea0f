/*
 * Presents one IAgentConfigService that forwards each call to either a WCF HTTP client or an SMTP
 * client. Settings, vendors, reader definitions, printer models and auto-update notices always go
 * over HTTP. The two report uploads choose per call: SMTP when SMTP reports are enabled and both a
 * server and a default sender are set, HTTP otherwise.
 */
using System;
using System.Collections.Generic;
using Agent.Data.Remote;
using Server.Data;
using Server.Data.Dto;
using Server.Data.PollTasks;
using Shared.Interfaces;
using _valrevel.SnmpReportDto;

namespace Agent.SnmpService.Remote
{
    public class CompositeAgentConfigServiceClient : IAgentConfigService
    {
        private readonly AgentConnectionSettings _connectionSettings;
        private readonly CorrectlyClosingWcfAgentConfigServiceClient _httpAgentConfigServiceClient;
        private readonly SmtpAgentConfigServiceClient _smtpAgentConfigService;

        public CompositeAgentConfigServiceClient(AgentConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings;
            // The SSL flag is passed as a lambda over the settings object, so a later change to
            // UseSSL is seen on the next HTTP connection.
            _httpAgentConfigServiceClient =
                new CorrectlyClosingWcfAgentConfigServiceClient(() => connectionSettings.UseSSL);
            _smtpAgentConfigService = new SmtpAgentConfigServiceClient(connectionSettings);
        }


        public LocationDto GetLocationSettings(Guid location)
        {
            return _httpAgentConfigServiceClient.GetLocationSettings(location);
        }

        public void UploadLocationReport(Guid location, ReportData report)
        {
            ResolveAgentConfigServiceForReportUpload().UploadLocationReport(location, report);
        }

        public void UploadLocationDtoReport(Guid location, Report report)
        {
            ResolveAgentConfigServiceForReportUpload().UploadLocationDtoReport(location, report);
        }

        [Obsolete]
        public void UploadLocationPrinterModels(IList<PrinterModel> discoveredPrinterModels)
        {
            _httpAgentConfigServiceClient.UploadLocationPrinterModels(discoveredPrinterModels);
        }

        public List<PollTaskDefinition> GetReadersFor(string printerKey, string sysObjectId, string agentVersion, Guid? dataCollectorId)
        {
            return _httpAgentConfigServiceClient.GetReadersFor(printerKey, sysObjectId, agentVersion, dataCollectorId);
        }

        public Dictionary<string, string> GetVendors()
        {
            return _httpAgentConfigServiceClient.GetVendors();
        }

        public void AutoUpdateStarted(Guid location)
        {
            _httpAgentConfigServiceClient.AutoUpdateStarted(location);
        }

        public void AutoUpdateFinished(Guid location)
        {
            _httpAgentConfigServiceClient.AutoUpdateFinished(location);
        }

        private bool CheckIfSmtpEnabledAndValid()
        {
            // SmtpServer fails the check only when null or empty, but DefaultSender also fails
            // when it is whitespace; any failure routes reports to HTTP.
            return _connectionSettings.EnableSmtpReports &&
                   !string.IsNullOrEmpty(_connectionSettings.Smtp.SmtpServer) &&
                   !string.IsNullOrWhiteSpace(_connectionSettings.Smtp.DefaultSender);
        }

        /// <summary>
        /// Evaluated on every upload, so edits to the settings between uploads switch the route
        /// without rebuilding this object.
        /// </summary>
        private IAgentConfigService ResolveAgentConfigServiceForReportUpload()
        {
            if (!CheckIfSmtpEnabledAndValid())
            {
                return _httpAgentConfigServiceClient;
            }

            return _smtpAgentConfigService;
        }
    }
}
