/*
 * Routes API calls through an authenticated connection. Each public method hands RequestApi a
 * lambda that receives an access token and forwards it, with the method's own arguments, to the
 * matching call on the api object. The connection owns supplying the token, while the api object
 * performs the request. Create builds the whole chain from a server url and a proxy.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Agent.ControlPanel.Services.IdentityAccess;
using QuaroRen.Monads;

namespace Agent.ControlPanel.Services
{
    public class OpportunitiesConnection : IOpportunitiesConnection
    {
        private readonly IOpportunitiesApi _api;
        private readonly IAuthenticatedConnection _connection;


        /// <summary>
        /// Both dependencies are required, so a null fails here instead of at the first request.
        /// </summary>
        public OpportunitiesConnection(IOpportunitiesApi api, IAuthenticatedConnection connection)
        {
            if (api == null)
                throw (new ArgumentNullException("api"));
            if (connection == null)
                throw (new ArgumentNullException("connection"));
            _connection = connection;
            _api = api;
        }

        public static OpportunitiesConnection Create(string url, IAuthenticatedConnection connection, IWebProxy proxy)
        {
            return (new OpportunitiesConnection(new OpportunitiesApi(new OpportunitiesUrls(url), proxy), connection));
        }

        public Task<Maybe<OrganizationalUnit>> GetMyOrganizationalUnit()
        {
            return (_connection.RequestApi(accessToken => _api.GetMyOrganizationalUnit(accessToken)));
        }

        public Task<OrganizationalUnit[]> GetOrganizationalUnits()
        {
            return (_connection.RequestApi(accessToken => _api.GetOrganizationalUnits(accessToken)));

        }

        public Task<OrganizationalUnit[]> GetOrganizationalUnits(Guid parentId)
        {
            // The lambda captures parentId and passes it to the api overload along with the token.
            return (_connection.RequestApi(accessToken => _api.GetOrganizationalUnits(accessToken, parentId)));
        }

        public Task CreateAccount(Guid id, string accountName, Guid parentId)
        {
            return (_connection.RequestApi(accessToken => _api.CreateAccount(accessToken, id, accountName, parentId)));
        }

        public Task<Maybe<OrganizationalUnit>> GetOrganizationalUnit(Guid id)
        {
            return (_connection.RequestApi(accessToken => _api.GetOrganizationalUnit(accessToken, id)));
        }
    }
}
