/*
 * Token-free counterpart of IPrintingInsightsApi with the same data collector operations, except
 * that collector lookup keeps only the overload without an account id.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using FrontIT.Monads;

namespace Agent.ControlPanel.Services
{
    public interface IPrintingInsightsConnection
    {
        Task<DataCollectorRendition[]> GetDataCollectors(Guid accountId);
        Task<Maybe<DataCollectorRendition>> GetDataCollector(Guid dataCollectorId);
        Task SaveDataCollector(Guid accountId, Guid dataCollectorId, string name, IpRangeRendition[] ipRanges);

        Task SaveDataCollectorIpRange(Guid accountId, Guid dataCollectorId, IPAddress from, IPAddress to);
        Task DeleteDataCollectorIpRange(Guid targetAccountId, Guid dataCollectorId, IPAddress from, IPAddress to);
    }
}
