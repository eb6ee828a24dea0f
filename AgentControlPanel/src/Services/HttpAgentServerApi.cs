/*
 * Client for the agent server's data collector endpoints: it reads and edits a collector's IP
 * ranges and reads its scanned DNS names. HttpAgentServerUrls builds each address. Each call
 * creates its own HttpClient through the given proxy, sends one JSON request, and disposes the
 * client.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FrontIT.Monads;
using _valrevel.ModelsDirectory.Api.Client;

namespace Agent.ControlPanel.Services
{
	public class HttpAgentServerApi : IAgentServerApi
	{
		private readonly HttpAgentServerUrls _urls;
		private readonly IWebProxy _proxy;

		public HttpAgentServerApi(HttpAgentServerUrls urls, IWebProxy proxy)
		{
			_urls = urls;
			_proxy = proxy;
		}

		/// <summary>
		/// Lets callers pass a plain base URL; the urls object adds the trailing slash if it is
		/// missing.
		/// </summary>
		public static HttpAgentServerApi Create(string url, IWebProxy proxy)
		{
			return new HttpAgentServerApi(new HttpAgentServerUrls(url), proxy);
		}

		public async Task<Maybe<IpRangeRendition[]>> GetIpRanges(Guid dataCollectorId)
		{
			using (var client = CreateClient(_proxy))
			{
				// The await sits inside the using block, so the client is disposed only after the
				// response has been read.
				return await client.GetMaybeAsync<IpRangeRendition[]>(_urls.DataCollectorIpRanges(dataCollectorId));
			}
		}

		public async Task<string[]> GetScannedDnsNames(Guid dataCollectorId)
		{
			using (var client = CreateClient(_proxy))
			{
				return await client.GetAsync<string[]>(_urls.DataCollectorScannedDnsNames(dataCollectorId));
			}
		}

		public async Task SaveIpRange(Guid dataCollectorId, IPAddress from, IPAddress to)
		{
			using (var client = CreateClient(_proxy))
			{
				// The body is null; the range is carried entirely in the URL path.
				await client.PutAsync<object>(_urls.DataCollectorIpRange(dataCollectorId, from, to), null);
			}
		}

		public async Task DeleteIpRange(Guid dataCollectorId, IPAddress from, IPAddress to)
		{
			using (var client = CreateClient(_proxy))
			{
				await client.DeleteAsync(_urls.DataCollectorIpRange(dataCollectorId, from, to));
			}
		}

		/// <summary>
		/// Each call builds a new client with an Accept header for JSON. The proxy may be null.
		/// </summary>
		private static HttpClient CreateClient(IWebProxy proxy = null)
		{
			var client = HttpClientFactory.CreateClient(proxy);
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			return client;
		}
	}
}
