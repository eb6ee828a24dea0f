/*
 * Supplies the legacy control panel's application name, icon and localized strings, switching to
 * standalone variants when built with the standalone flag. LocalizedValueFor reads the
 * Cultures.Branding resources in the culture last given to SetCulture, so SetCulture should run
 * before lookups that depend on it.
 */
using System.Globalization;
using System.Reflection;
using System.Windows.Media;
using Agent.ControlPanel.Branding;
using Agent.ControlPanel.Legacy.Cultures;

namespace Agent.ControlPanel.Legacy;

public class LegacyBranding : IBranding
{
    private readonly bool _isStandalone;

    public LegacyBranding(bool isStandalone)
    {
        _isStandalone = isStandalone;
    }

    public string ApplicationName => Resources.ApplicationName;


    public ImageSource? Icon => IconUtilities.GetIconFromResource(Assembly.GetExecutingAssembly(),
        "Agent.ControlPanel.Legacy.icon.ico");

    public string AgentApplicationName
    {
        get
        {
            if (_isStandalone)
            {
                return Resources.StandaloneAgentApplicationName;
            }

            return Resources.AgentApplicationName;
        }
    }

    public void SetCulture(CultureInfo culture)
    {
        Cultures.Branding.Culture = culture;
    }

    public string LocalizedValueFor(string key)
    {
        string? value = null;
        if (_isStandalone)
        {
            value = Cultures.Branding.ResourceManager.GetString("Standalone" + key, Cultures.Branding.Culture);
        }

        // Falls back to the plain key when not standalone or when the "Standalone"+key entry is
        // null, e.g. "Title" tries "StandaloneTitle" then "Title"; an empty standalone entry is
        // not null and does not fall back.
        value ??= Cultures.Branding.ResourceManager.GetString(key, Cultures.Branding.Culture);

        // Callers get "" rather than null for a missing key.
        if (string.IsNullOrEmpty(value))
        {
            return "";
        }

        return value;
    }
}
