/*
 * Exercises GetMaybeAsync and PutAsync on HttpClient against a LocalHttpServer. For GetMaybeAsync,
 * 200 yields a value, 404 an empty result, 401 a TokenExpiredException and 500 an HttpApiException
 * carrying the status. PutAsync must send its value as a JSON body and throw when the server
 * answers 400.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using _valrevel.ModelsDirectory.Api.Client;
using _valrevel.ModelsDirectory.Api.Client.Models;
using Xunit;

namespace Agent.Tests.Library
{
    public class HttpExtensionsTests
    {
        private static LocalHttpServer StatusServer() => new LocalHttpServer((request, body) =>
        {
            // The first path segment is the status to send back, e.g. "/404" gives Segments "/"
            // and "404", so 404; only 200 gets a Manufacturer body, every other status an error
            // object.
            var status = int.Parse(request.Url.Segments[1].TrimEnd('/'));
            return (status, "application/json", status == 200 ? "{\"Name\":\"Acme\"}" : "{\"error\":\"x\"}");
        });

        [Fact]
        public async Task GetMaybeAsync_gives_Some_for_200_and_None_for_404()
        {
            using (var server = StatusServer())
            using (var client = new HttpClient())
            {
                var found = await client.GetMaybeAsync<Manufacturer>(server.BaseUrl + "200");
                var missing = await client.GetMaybeAsync<Manufacturer>(server.BaseUrl + "404");

                Assert.True(found.HasValue);
                Assert.Equal("Acme", found.Value.Name);
                Assert.False(missing.HasValue);
            }
        }

        [Fact]
        public async Task GetMaybeAsync_throws_TokenExpired_for_401_and_HttpApiException_with_status_for_500()
        {
            using (var server = StatusServer())
            using (var client = new HttpClient())
            {
                await Assert.ThrowsAsync<TokenExpiredException>(() => client.GetMaybeAsync<Manufacturer>(server.BaseUrl + "401"));
                var error = await Assert.ThrowsAsync<HttpApiException>(() => client.GetMaybeAsync<Manufacturer>(server.BaseUrl + "500"));
                Assert.Equal(HttpStatusCode.InternalServerError, error.StatusCode);
                // The message is expected to hold both the numeric code and the enum name of the
                // status.
                Assert.Contains("500 InternalServerError", error.Message);
            }
        }

        [Fact]
        public async Task PutAsync_sends_the_value_as_json_and_throws_on_failure()
        {
            // The handler sets this before the response is written, so it is in place once the
            // awaited PutAsync returns.
            string received = null;
            using (var server = new LocalHttpServer((request, body) =>
            {
                received = request.HttpMethod + " " + body;
                return (request.Url.AbsolutePath == "/ok" ? 204 : 400, null, "");
            }))
            using (var client = new HttpClient())
            {
                await client.PutAsync(server.BaseUrl + "ok", new OidModelSaveRequest { ModelName = "M1" });
                Assert.StartsWith("PUT {", received);
                Assert.Contains("\"ModelName\":\"M1\"", received);

                // An empty request still gets a 400, since the handler answers 204 only for the
                // /ok path.
                await Assert.ThrowsAsync<HttpApiException>(() => client.PutAsync(server.BaseUrl + "bad", new OidModelSaveRequest()));
            }
        }
    }
}
