using System.Globalization;
using System.Windows.Media;

namespace Agent.ControlPanel.Branding
{
    /// <summary>
    /// Represents a branding for the agent
    /// </summary>
    public interface IBranding
    {
        /// <summary>
        /// Gets the application name
        /// </summary>
        string ApplicationName { get; }

        /// <summary>
        /// Gets the application icon
        /// </summary>
        ImageSource Icon { get; }

        /// <summary>
        /// Gets the agent application name
        /// </summary>
        string AgentApplicationName { get; }

        /// <summary>
        /// Gets the localized version of the resource with the specified key
        /// </summary>
        /// <param name="key">Key of the resource</param>
        /// <returns>Localized resource or if not localized, the value of the key</returns>
        string LocalizedValueFor(string key);

        /// <summary>
        /// Updates the branding resources to use the specified culture
        /// </summary>
        /// <param name="culture">Culture to use</param>
        void SetCulture(CultureInfo culture);
    }
}
