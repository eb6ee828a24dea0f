/*
 * Interface for polling configuration: which poll task definitions apply to a printer, a vendor
 * dictionary, and location settings.
 */
using System.Collections.Generic;
using Server.Data;
using Server.Data.Dto;
using Server.Data.PollTasks;

namespace Agent.SnmpService.Manager
{
    public interface IPollingConfiguration : IConfigurationBase
    {
        List<PollTaskDefinition> GetReadersFor(string printerKey, string sysObjectId, string agentVersion);
        Dictionary<string, string> GetVendors();
        LocationDto LocationConfig { get; }
    }
}
