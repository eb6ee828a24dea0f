/*
 * Declares asynchronous operations to create a customer, get the customer account for an access
 * token, and create a data collector under a customer id.
 */
using System;
using System.Threading.Tasks;

namespace Agent.ControlPanel.Services
{
    public interface ICustomerCreationService
    {
        Task CreateCustomerAsync(CustomerInformation customerInfo);
        Task<OrganizationalUnit> GetCustomerAccountAsync(string accessToken);
        Task CreateDataCollectorAsync(string accessToken, Guid customerId, Guid dataCollectorId, DataCollectorInformation dataCollectorInformation);
    }
}
