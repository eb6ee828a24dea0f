/*
 * A poll query writes into a printer poll result; Update returns a bool.
 */
using Agent.Data.CollectedData;

namespace Agent.SnmpService.Manager.Polling.Queries
{
    public interface IPollQuery
    {
        bool Update(PrinterPollResult printer);
    }
}
