/*
 * Builds service request URLs from a base address that always ends in a slash, so an appended
 * endpoint name never merges into the last path segment.
 */
namespace Agent.AutoUpdater
{  
    public class AutoUpdateUrls
    {
        private readonly string _serviceUrl;

        public AutoUpdateUrls(string serviceUrl)
        {
            if (!serviceUrl.EndsWith("/"))
            {
                serviceUrl = serviceUrl + "/";
            }
            _serviceUrl = serviceUrl;
        }

        public string CheckForUpdate(AgentSetupType type, System.Guid? dataCollectorId = null)
        {
            var urlBuilder = new UrlBuilder($"{_serviceUrl}CheckForUpdate")
                .AddParameter("type", type.ToString("G"));

            if (dataCollectorId != null)
            {
                urlBuilder.AddParameter("id", dataCollectorId.ToString());
            }
            return urlBuilder.Build();
        }

        public override string ToString()
        {
            return $"{nameof(AutoUpdateUrls)}({_serviceUrl})";
        }
    }
}
