/*
 * WCF service contract through which an agent, identified by a location Guid, fetches its location
 * settings, vendor names and poll-task definitions for a printer, uploads reports and discovered
 * printer models, and reports when an auto-update starts and finishes.
 */
using System.Collections.Generic;
using System.ServiceModel;
using _valrevel.SnmpReportDto;
using Server.Data;
using Server.Data.Dto;
using Server.Data.PollTasks;

namespace Shared.Interfaces
{
    [ServiceContract]
    // ReSharper disable once InconsistentNaming
    public interface IAgentConfigService
    {
        [OperationContract]
        LocationDto GetLocationSettings(System.Guid location);
        
        [OperationContract]
        void UploadLocationReport(System.Guid location, ReportData report);

        /// <summary>
        /// The explicit Name and Action pin this operation's SOAP action to the
        /// INewAgentConfigService path instead of the default derived from this interface.
        /// </summary>
        [OperationContract(Name = "UploadLocationDtoReport", Action = "http://tempuri.org/INewAgentConfigService/UploadLocationDtoReport")]
        void UploadLocationDtoReport(System.Guid location, Report report);

        [OperationContract]
        [System.Obsolete]
        void UploadLocationPrinterModels(IList<PrinterModel> discoveredPrinterModels);
                        
        [OperationContract]
        List<PollTaskDefinition> GetReadersFor(string printerKey, string sysObjectId, string agentVersion, System.Guid? dataCollectorId);

        [OperationContract]
        Dictionary<string, string> GetVendors();

        [OperationContract]
        void AutoUpdateStarted(System.Guid location);

        [OperationContract]
        void AutoUpdateFinished(System.Guid location);
    }
}
