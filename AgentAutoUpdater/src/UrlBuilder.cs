/*
 * Collects URL-encoded query parameters in insertion order and appends them to the base URL with
 * "?" and "&". Null values are skipped, and with no parameters the base URL comes back unchanged.
 */
using System.Collections.Generic;
using System.Web;

namespace Agent.AutoUpdater
{
    public class UrlBuilder
    {
        private readonly string _baseUrl;
        private readonly List<string> _parameters = new List<string>();

        public UrlBuilder(string baseUrl)
        {
            _baseUrl = baseUrl;
        }

        public UrlBuilder AddParameter(string name, string value)
        {
            if (value == null)
            {
                return this;
            }

            // Only the value is encoded; HttpUtility.UrlEncode turns a space into "+".
            _parameters.Add($"{name}={HttpUtility.UrlEncode(value)}");
            return this;
        }

        public string Build()
        {
            return _parameters.Count > 0 ? $"{_baseUrl}?{string.Join("&", _parameters)}" : _baseUrl;
        }
    }
}
