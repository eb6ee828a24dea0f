/*
 * Declares asynchronous calls that read and create organizational units, each taking the access
 * token explicitly as its first argument.
 */
using System;
using System.Threading.Tasks;
using FrontIT.Monads;

namespace Agent.ControlPanel.Services
{
    public interface IOpportunitiesApi
    {
        /// <summary>
        /// Single-unit lookups return a Maybe, while list lookups return arrays.
        /// </summary>
        Task<Maybe<OrganizationalUnit>> GetMyOrganizationalUnit(string accessToken);

        Task<OrganizationalUnit[]> GetOrganizationalUnits(string accessToken);

        Task<OrganizationalUnit[]> GetOrganizationalUnits(string accessToken, Guid parentId);

        Task CreateAccount(string accessToken, Guid id, string accountName, Guid parentId);

        Task<Maybe<OrganizationalUnit>> GetOrganizationalUnit(string accessToken, Guid id);
    }
}
