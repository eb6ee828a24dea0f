/*
 * Offers the same five organizational unit operations as IOpportunitiesApi, minus the access-token
 * parameter, so callers of this interface pass no token.
 */
using System;
using System.Threading.Tasks;
using FrontIT.Monads;

namespace Agent.ControlPanel.Services
{
    public interface IOpportunitiesConnection
    {
        Task<Maybe<OrganizationalUnit>> GetMyOrganizationalUnit();

        Task<OrganizationalUnit[]> GetOrganizationalUnits();

        Task<OrganizationalUnit[]> GetOrganizationalUnits(Guid parentId);

        Task CreateAccount(Guid id, string accountName, Guid parentId);

        Task<Maybe<OrganizationalUnit>> GetOrganizationalUnit(Guid id);
    }
}
