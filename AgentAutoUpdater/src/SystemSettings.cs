/*
 * Static settings read mostly from the appSettings section, with a built-in fallback wherever one
 * is given. The expression-bodied properties re-read their setting on each access. SetSettings has
 * to run before DataDirectory or ConfigurationFilePath are read for standalone mode to take
 * effect. Service URLs can be switched between http and https through GetUrlWithCorrectSSLSetting.
 */
using System;
using System.Configuration;
using System.Linq;
using System.IO;

namespace Agent.AutoUpdater
{
    public static class SystemSettings
    {
        /// <summary>
        /// In standalone mode this is Data under the executable's base directory. Otherwise it is
        /// the machine-wide application data folder, in a subfolder named by AppName or else
        /// "PrinterAgent".
        /// </summary>
        public static string DataDirectory => IsStandalone
            ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data")
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                ConfigurationManager.AppSettings["AppName"] ?? "PrinterAgent");

        public static bool IsStandalone { get; private set; }

        public static string ConfigurationFilePath => Path.Combine(DataDirectory, "PrinterAgent.config");

        public static void SetSettings(bool isStandalone, string dataFolder)
        {
            IsStandalone = isStandalone;
        }

        public static Uri GetConfigServiceUri(bool? useSSL = null)
        {
            var configServiceUri = new Uri(ConfigServiceEndpoint);
            return GetUrlWithCorrectSSLSetting(configServiceUri, useSSL);
        }

        public static Uri GetUrlWithCorrectSSLSetting(Uri originalUri, bool? useSSL = null)
        {
            if (!useSSL.HasValue)
            {
                return originalUri;
            }

            var newUri = new UriBuilder(originalUri);
            if (originalUri.IsDefaultPort)
            {
                // Remove the default port, that works for both the http and https scheme.
                // (otherwise, the port is not updated, when the scheme changes)
                newUri.Port = -1;
            }
            newUri.Scheme = useSSL.Value ? "https" : "http";
            return newUri.Uri;
        }

        /// <summary>
        /// Shared by GetConfigServiceUri and GetAgentServerApiEndpoint; a malformed configured
        /// value makes their Uri constructor throw.
        /// </summary>
        private static string ConfigServiceEndpoint => 
            ConfigurationManager.AppSettings["ConfigServiceEndpoint"]
            ?? "https://services.fleetvendor.example/AgentConfigService.svc";

        public static string GetAgentServerApiEndpoint(bool? useSSL = null)
        {
            var configServiceUri = new Uri(ConfigServiceEndpoint);
            var baseUrl = configServiceUri.AbsoluteUri;
            var baseUri = new Uri(baseUrl.Remove(baseUrl.Length - configServiceUri.Segments.Last().Length));
            return GetUrlWithCorrectSSLSetting(baseUri, useSSL).ToString();
        }

        /// <summary>
        /// A {tenantId} token in the configured or default value is replaced by the given id; a
        /// null id removes the token.
        /// </summary>
        public static string GetOpportunitiesApiEndpoint(string tenantId) =>
            (ConfigurationManager.AppSettings["opportunitiesApiEndpoint"]
            ?? "https://opportunitiesapi.fleetvendor.example/").Replace("{tenantId}", tenantId);

        public static string GetPrintingInsightsApiEndpoint(string tenantId) =>
            (ConfigurationManager.AppSettings["printingInsightsApiEndpoint"]
            ?? "https://printinginsightsapi.fleetvendor.example/").Replace("{tenantId}", tenantId);

        public static string GetIdentityAccessApiEndpoint(string tenantId) =>
            (ConfigurationManager.AppSettings["identityEndpoint"]
            ?? "https://identity.fleetvendor.example").Replace("{tenantId}", tenantId);

        public static string GetClientId(string tenantId) =>
            (ConfigurationManager.AppSettings["clientId"]
            ?? "{tenantId}-CLIENT-ID-PLACEHOLDER").Replace("{tenantId}", tenantId);

        /// <summary>
        /// This and the following four settings have no fallback and return null when the key is
        /// absent.
        /// </summary>
        public static string ControlServiceBaseAddress =>
            ConfigurationManager.AppSettings["ControlServiceBaseAddress"];

        public static string EmailReportsReceiver =>
            ConfigurationManager.AppSettings["EmailReportsReceiver"];

        public static string RegistryRoot =>
            ConfigurationManager.AppSettings["RegistryRoot"];

        public static string RegistryConfigurationSettingName =>
            ConfigurationManager.AppSettings["RegistryConfigurationSetting"];

        public static string ModelsDirectoryApiEndpoint =>
            ConfigurationManager.AppSettings["ModelsDirectoryApiEndpoint"];

        /// <summary>
        /// A missing or non-integer value falls back to two hours; a value of 90 gives 90 seconds.
        /// </summary>
        public static TimeSpan AutoUpdateCheckingInterval =>
            int.TryParse(ConfigurationManager.AppSettings["AutoUpdateCheckIntervalDurationInSeconds"], out int durationInSeconds) 
                ? TimeSpan.FromSeconds(durationInSeconds)
                : TimeSpan.FromHours(2);

        public static string AutoUpdateApiEndpoint =>
            ConfigurationManager.AppSettings["AutoUpdateApiEndpoint"] ?? "https://services.fleetvendor.example";

        public static int GetPollTableCacheDuration()
        {
            var pollTableCacheDurationSetting = ConfigurationManager.AppSettings["PollTableCacheDuration"];
            // Milliseconds; a missing or non-numeric setting gives 14,400,000 ms.
            return pollTableCacheDurationSetting != null && int.TryParse(pollTableCacheDurationSetting, out var durationInMs)
                ? durationInMs
                : 4 * 60 * 60 * 1000; // 4 hours
        }
    }
}
