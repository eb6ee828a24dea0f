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

		/// <summary>Hides the printers that the last completed discovery did not find.</summary>
		void HideOldDiscoveries();

		List<DiscoveredPrinter> GetVisibleDiscoveries();
	}
}
