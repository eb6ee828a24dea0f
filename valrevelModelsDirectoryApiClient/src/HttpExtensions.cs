using FrontIT.Extensions;
using FrontIT.Monads;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;

namespace _valrevel.ModelsDirectory.Api.Client {
    public static class HttpExtensions {

        /// <summary>
        /// Builds "&lt;code&gt; &lt;name&gt;: &lt;reason&gt;", e.g. "404 NotFound: Not Found", and
        /// appends the body only for JSON replies. Every caller gets the same leading sentence.
        /// </summary>
        public static async Task<string> FormatErrorMessage(this HttpResponseMessage response) {
            string responseText = string.Format("{0} {1}: {2}", (int)response.StatusCode, response.StatusCode, response.ReasonPhrase);
            // ContentType is null when the reply declares none. MediaType excludes parameters, so
            // "application/json; charset=utf-8" still matches.
            if (response.Content.Headers.ContentType != null
                    && response.Content.Headers.ContentType.MediaType == "application/json") {
                var bodyText = await response.Content.ReadAsStringAsync();
                responseText = responseText + "\r\n" + bodyText;
            }

            return string.Format("Could not login. The returned response was: {0}",
                            responseText);
        }


        /// <summary>
        ///  Wykonuje request GET na podany URL i próbuje sparsować wynik do obiektu typu podanego w parametrze T.
        ///  W przypadku odpowiedzi z kodem http: 404 Not Found - zwracana jest pusta wartość Maybe. Odpowiedź 401 Unauthorized powoduje wyrzucenie TokenExpiredException, pozostałe nieudane odpowiedzi z serwera powodują wyrzucenie HttpApiException.
        /// </summary>
        public static async Task<Maybe<T>> GetMaybeAsync<T>(this HttpClient client, string url) {
            var response = await client.GetAsync(url);
            // Tested before the success check so that a 404 yields an empty Maybe instead of an
            // HttpApiException.
            if (response.StatusCode == HttpStatusCode.NotFound) {
                return Maybe.None<T>();
            }
            // 401 is tested before IsSuccessStatusCode, otherwise it would surface as a plain
            // HttpApiException.
            if (response.StatusCode == HttpStatusCode.Unauthorized) {
                throw new TokenExpiredException(await response.FormatErrorMessage());
            } else if (!response.IsSuccessStatusCode) {
                throw new HttpApiException(response.StatusCode, await response.FormatErrorMessage());
            }

            // Every 2xx reply becomes Some, and only 404 gives None.
            return Maybe.Some<T>(await response.Content.ReadAsAsync<T>());
        }

        /// <summary>
        ///  Wykonuje request GET na podany URL i próbuje sparsować wynik do obiektu typu podanego w parametrze T.
        ///  W przypadku odpowiedzi z kodem http: 404 Not Found - Metoda wyrzuca wyjątek HttpApiException. 
        ///  Z tego powodu metoda GetMaybeAsync jest preferowana do 'strzałów', które mogą się odwoływać do niewidniejacych jeszcze obiektów.
        ///  Odpowiedź 401 Unauthorized powoduje wyrzucenie TokenExpiredException, pozostałe nieudane odpowiedzi z serwera powodują wyrzucenie HttpApiException.
        /// </summary>
        public static async Task<T> GetAsync<T>(this HttpClient client, string url) {
            // Unlike GetMaybeAsync, a 404 here falls through to HttpApiException.
            var response = await client.GetAsync(url);
            if (response.StatusCode == HttpStatusCode.Unauthorized) {
                throw new TokenExpiredException(await response.FormatErrorMessage());
            } else if (!response.IsSuccessStatusCode) {
                throw new HttpApiException(response.StatusCode, await response.FormatErrorMessage());
            }
            return await response.Content.ReadAsAsync<T>();
        }

        /// <summary>
        ///  Wykonuje request PUT na podany URL przesyłając obiekt T i sprawdza status odpowiedzi zwróconej przez serwer. 
        /// </summary>
        public static async Task PutAsync<T>(this HttpClient client, string url, T value) {
            // The value is sent as JSON, and on success the reply body is never read.
            var response = await client.PutAsJsonAsync(url, value);
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                throw new TokenExpiredException(await response.FormatErrorMessage());
            } else if (!response.IsSuccessStatusCode) {
                throw new HttpApiException(response.StatusCode, await response.FormatErrorMessage());
            }
        }
    }
}
