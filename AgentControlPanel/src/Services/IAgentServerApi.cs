/*
 * Declares the asynchronous calls for reading a data collector's IP ranges and scanned DNS names
 * and for saving or deleting its IP ranges.
 */
using Agent.ControlPanel.ViewModels;
using FrontIT.Monads;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Agent.ControlPanel.Services {
    public interface IAgentServerApi {
        Task<Maybe<IpRangeRendition[]>> GetIpRanges(Guid dataCollectorId);
        Task<string[]> GetScannedDnsNames(Guid dataCollectorId);
        /// <summary>
        /// Each range is passed as its two end addresses.
        /// </summary>
        Task SaveIpRange(Guid dataCollectorId, IPAddress from, IPAddress to);
        Task DeleteIpRange(Guid dataCollectorId, IPAddress from, IPAddress to);
    }
}
