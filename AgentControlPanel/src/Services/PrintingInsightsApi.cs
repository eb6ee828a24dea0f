/*
 * Client for the printing insights service, which reads and edits data collectors and their IP
 * ranges, either scoped to an account or addressed by collector id alone. PrintingInsightsUrls
 * builds each URL. Every method takes a caller-supplied access token and creates an authorised
 * HttpClient per call. The access-token parameter has the same shape as the string
 * AuthenticatedConnection.RequestApi hands its callback.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using FrontIT.Monads;

namespace Agent.ControlPanel.Services
{
	public class PrintingInsightsApi : IPrintingInsightsApi
	{
		private readonly PrintingInsightsUrls _urls;
		private readonly IWebProxy _proxy;

		public PrintingInsightsApi(PrintingInsightsUrls urls, IWebProxy proxy)
		{
			_urls = urls;
			_proxy = proxy;
		}

		public async Task<DataCollectorRendition[]> GetDataCollectors(string accessToken, Guid accountId)
		{
			using (var client = CreateAuthorizedClient(accessToken, _proxy))
			{
				return await client.GetAsync<DataCollectorRendition[]>(_urls.DataCollectors(accountId));
			}
		}

		public async Task<Maybe<DataCollectorRendition>> GetDataCollector(string accessToken, Guid accountId, Guid dataCollectorId)
		{
			using (var client = CreateAuthorizedClient(accessToken, _proxy))
			{
				return await client.GetMaybeAsync<DataCollectorRendition>(_urls.DataCollector(accountId, dataCollectorId));
			}
		}

		/// <summary>
		/// This overload uses the collector-only URL with no account id in the path.
		/// </summary>
		public async Task<Maybe<DataCollectorRendition>> GetDataCollector(string accessToken, Guid dataCollectorId)
		{
			using (var client = CreateAuthorizedClient(accessToken, _proxy))
			{
				return await client.GetMaybeAsync<DataCollectorRendition>(_urls.DataCollector(dataCollectorId));
			}
		}

		public async Task SaveDataCollector(string accessToken, Guid accountId, Guid dataCollectorId, string name, IpRangeRendition[] ipRanges)
		{
			using (var client = CreateAuthorizedClient(accessToken, _proxy))
			{
				// Sends the name and the ranges together as one JSON object, replacing the
				// collector's data at that URL.
				await client.PutAsync(_urls.DataCollector(accountId, dataCollectorId), new { name, ipRanges });
			}
		}

		public async Task SaveDataCollectorIpRange(string accessToken, Guid accountId, Guid dataCollectorId, IPAddress from, IPAddress to)
		{
			using (var client = CreateAuthorizedClient(accessToken, _proxy))
			{
				// The body is null; both range ends are carried in the URL path.
				await client.PutAsync<object>(_urls.DataCollectorIpRange(accountId, dataCollectorId, from, to), null);
			}
		}

		public async Task DeleteDataCollectorIpRange(string accessToken, Guid accountId, Guid dataCollectorId, IPAddress from, IPAddress to)
		{
			using (var client = CreateAuthorizedClient(accessToken, _proxy))
			{
				await client.DeleteAsync(_urls.DataCollectorIpRange(accountId, dataCollectorId, from, to));
			}
		}

		/// <summary>
		/// Sets the JSON Accept header and a Bearer Authorization header built from the given
		/// token. The token is not checked here.
		/// </summary>
		private HttpClient CreateAuthorizedClient(string accessToken, IWebProxy proxy = null)
		{
			var client = HttpClientFactory.CreateClient(proxy);
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
			return client;
		}
	}
}
