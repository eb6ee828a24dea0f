using System;
using System.Net.Http;
using System.Threading.Tasks;
using _valrevel.ModelsDirectory.Api.Client;
using Agent.AutoUpdater;

namespace Agent.SnmpService.AutoUpdates
{
    /// <summary>
    /// Asks the update API over HTTP. A 404 means that no update is offered and gives null; other
    /// failures throw (HttpApiException).
    /// </summary>
    public class HttpAutoUpdateApi : IAutoUpdateApi
    {
        private readonly AutoUpdateUrls _urls;

        public HttpAutoUpdateApi(AutoUpdateUrls urls)
        {
            _urls = urls;
        }

        public async Task<AgentUpdate> CheckForUpdate(AgentSetupType type, Guid? locationId)
        {
            using (var client = new HttpClient())
            {
                var update = await client.GetMaybeAsync<AgentUpdate>(_urls.CheckForUpdate(type, locationId));
                return update.Resolve(null);
            }
        }

        public override string ToString() => _urls.ToString();
    }
}
