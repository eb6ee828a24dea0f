using System;
using System.IO;
using System.Net;
using System.Xml;

namespace Agent.AutoUpdater
{
    /// <summary>
    /// Allows access to the configuration of the auto update mechanism.
    /// </summary>
    public class AutoUpdateConfig
    {
        /// <summary>
        /// Attempts to read the auto update config from the specified <paramref name="url"/>.
        /// </summary>
        /// <param name="url">URL of the configuration file (in XML format)</param>
        /// <exception cref="AutoUpdateConfigFileException">Failed to read the configuration file or its format was not valid.</exception>
        public void LoadConfig(string url)
        {
            // Every failure, from network errors to malformed XML or a missing required node, is
            // rethrown as AutoUpdateConfigFileException carrying the URL.
            try
            {
                var configDocument = new XmlDocument();
                // With no resolver, DTDs and external entities referenced by the fetched document
                // are not loaded.
                configDocument.XmlResolver = null;
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Accept = "application/xml";
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    configDocument.Load(stream);
                }

                // AvailableVersion, AppFileURL and Checksum are required. A missing node yields
                // null, and the InnerText access throws into the catch. Properties assigned before
                // that point keep their new values. "//" takes the first element of that name
                // anywhere in the document.
                var availableVersionNode = configDocument.SelectSingleNode("//AvailableVersion");
                AvailableVersion = availableVersionNode.InnerText;

                var urlNode = configDocument.SelectSingleNode("//AppFileURL");
                AppFileUrl = urlNode.InnerText;

                var checksumNode = configDocument.SelectSingleNode("//Checksum");
                Checksum = checksumNode.InnerText;

                // LatestChanges and ChangeLogURL are optional and fall back to an empty string.
                var changesNode = configDocument.SelectSingleNode("//LatestChanges");
                LatestChanges = changesNode?.InnerText ?? "";

                var changelogNode = configDocument.SelectSingleNode("//ChangeLogURL");
                ChangeLogUrl = changelogNode?.InnerText ?? "";
            }
            catch (Exception ex)
            {
                throw new AutoUpdateConfigFileException(url, ex);
            }
        }

        /// <summary>
        /// URL to the file containing the updated version of the app.
        /// </summary>
        public string AppFileUrl { get; set; }

        /// <summary>
        /// Available version of the app.
        /// </summary>
        public string AvailableVersion { get; set; }

        /// <summary>
        /// URL to the changelog file.
        /// </summary>
        public string ChangeLogUrl { get; set; }

        /// <summary>
        /// Checksum of <see cref="AppFileUrl"/>
        /// </summary>
        public string Checksum { get; set; }

        /// <summary>
        /// List of latest changes.
        /// </summary>
        public string LatestChanges { get; set; }
    }
}
