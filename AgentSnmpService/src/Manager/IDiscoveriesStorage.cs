using System.Collections.Generic;
using System.Net;
using Agent.Data.CollectedData;

namespace Agent.SnmpService.Manager
{
	public interface IDiscoveriesStorage
	{
		/// <summary>Null when no printer was found at the address.</summary>
		DiscoveredPrinter GetPrinter(IPAddress ip);

		/// <summary>Inserts or updates the printer as found (and shown) by the discovery.</summary>
		void Save(DiscoveredPrinter printer, IDiscovery discovery);

		void HideOutOfRangePrinters(DiscoveryIpPool ipPool);

		/// <summary>Hides the printers of the pass's community, or of no asked community, that the pass did not find.</summary>
		void HideOldDiscoveries(IDiscovery discovery, string community, string[] communities);

		List<DiscoveredPrinter> GetVisibleDiscoveries();
	}
}
