/*
 * Declares asynchronous data collector calls, each taking the access token first: list an
 * account's collectors, look one up, save a collector with its name and IP ranges, and save or
 * delete one IP range.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using FrontIT.Monads;

namespace Agent.ControlPanel.Services
{
    public interface IPrintingInsightsApi
    {
        Task<DataCollectorRendition[]> GetDataCollectors(string accessToken, Guid accountId);
        /// <summary>
        /// Lookup is offered both with and without the account id.
        /// </summary>
        Task<Maybe<DataCollectorRendition>> GetDataCollector(string accessToken, Guid dataCollectorId);
        Task<Maybe<DataCollectorRendition>> GetDataCollector(string accessToken, Guid accountId, Guid dataCollectorId);
        Task SaveDataCollector(string accessToken, Guid accountId, Guid dataCollectorId, string name, IpRangeRendition[] ipRanges);


        Task SaveDataCollectorIpRange(string accessToken, Guid accountId, Guid dataCollectorId, IPAddress from, IPAddress to);
        Task DeleteDataCollectorIpRange(string accessToken, Guid accountId, Guid dataCollectorId, IPAddress from, IPAddress to);
    }
}
