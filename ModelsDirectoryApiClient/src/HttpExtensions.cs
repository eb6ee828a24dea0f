/*
 * Wraps HttpClient calls so that each failure becomes an exception. GetMaybeAsync, GetAsync and
 * PutAsync all send the request, turn 401 into TokenExpiredException and turn any other
 * non-success status into HttpApiException, using FormatErrorMessage to build the message.
 * GetMaybeAsync also maps 404 to an empty Maybe instead of throwing. On success the GET helpers
 * deserialize the body with the default formatters from System.Net.Http.Formatting.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using FrontIT.Monads;

namespace _valrevel.ModelsDirectory.Api.Client
{
    public static class HttpExtensions
    {
        public static async Task<string> FormatErrorMessage(this HttpResponseMessage response)
        {
            // Status line such as "404 NotFound: Not Found": the numeric code, the enum name, then
            // the server's reason phrase.
            string details = string.Format("{0} {1}: {2}", (int)response.StatusCode, response.StatusCode, response.ReasonPhrase);
            // MediaType excludes parameters, so "application/json; charset=utf-8" also matches;
            // bodies of other types are left out of the message.
            if (response.Content.Headers.ContentType != null && response.Content.Headers.ContentType.MediaType == "application/json")
            {
                string error = await response.Content.ReadAsStringAsync();
                details += "\r\n" + error;
            }

            return String.Format("Could not login. The returned response was: {0}", details);
        }

        public static async Task<Maybe<T>> GetMaybeAsync<T>(this HttpClient client, string url)
        {
            HttpResponseMessage response = await client.GetAsync(url);
            // This check runs before the success test, which would otherwise treat 404 as a
            // failure and throw.
            if(response.StatusCode == HttpStatusCode.NotFound) return Maybe.None<T>();

            // A 401 gets its own exception type, separate from HttpApiException, so it can be
            // caught on its own.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new TokenExpiredException(await response.FormatErrorMessage());
            }

            if(!response.IsSuccessStatusCode)
            {
                HttpStatusCode code = response.StatusCode;
                string details = await response.FormatErrorMessage();

                throw new HttpApiException(code, details);                
            }

            // Only reached with a 2xx status, because every failure above has already thrown.
            T result = await response.Content.ReadAsAsync<T>();
            return Maybe.Some(result);
        }

        public static async Task<T> GetAsync<T>(this HttpClient client, string url)
        {
            HttpResponseMessage response = await client.GetAsync(url);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new TokenExpiredException(await response.FormatErrorMessage());
            }

            if (!response.IsSuccessStatusCode)
            {
                HttpStatusCode code = response.StatusCode;
                string details = await response.FormatErrorMessage();
                throw new HttpApiException(code, details);
            }

            T result = await response.Content.ReadAsAsync<T>();
            return result;
        }

        public static async Task PutAsync<T>(this HttpClient client, string url, T value)
        {
            // The value is serialized as JSON; on success the response body is never read.
            HttpResponseMessage response = await client.PutAsJsonAsync(url, value);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new TokenExpiredException(await response.FormatErrorMessage());
            }

            if (!response.IsSuccessStatusCode)
            {
                HttpStatusCode code = response.StatusCode;
                string details = await response.FormatErrorMessage();
                throw new HttpApiException(code, details);
            }            
        }
    }
}
