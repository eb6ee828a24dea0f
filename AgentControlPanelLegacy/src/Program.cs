/*
 * Entry point that turns command-line arguments into a feature profile and starts the WPF
 * application with it, a data folder under common application data, and branding. "/setup" adds
 * Setup, "--standalone" adds Standalone, and a "/bootstrapperPath=" argument containing a
 * brace-wrapped GUID adds a LocationId feature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Agent.ControlPanel.Branding;
using Agent.SnmpService.FeatureFlagging;
using System.Text.RegularExpressions;

namespace Agent.ControlPanel.Legacy;

public class Program
{
    private static readonly string AppName = "PrinterAgent";

    [STAThread]
    public static void Main(string[] args)
    {
        var dataPath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AppName);
        var features = new List<Feature>();
        if (args.Any(x => string.Equals(x, "/setup", StringComparison.OrdinalIgnoreCase)))
        {
            features.Add(Features.Setup);
        }

        // Exact, case-sensitive match, unlike the "/setup" check above.
        if (args.Contains("--standalone"))
        {
            features.Add(Features.Standalone);
        }

        // Only the first argument with this case-sensitive prefix is used.
        var bootstrapper = args.FirstOrDefault(a => a.StartsWith("/bootstrapperPath="));
        if (bootstrapper != null)
        {
            // Needs at least one character on each side of the braces; the greedy ".+" captures
            // the last qualifying GUID, e.g.
            // "/bootstrapperPath=C:\{01234567-89ab-cdef-0123-456789abcdef}\a.exe" gives group 1
            // with its braces.
            var match = Regex.Match(bootstrapper,
                "^\\/bootstrapperPath=.+({[0-9A-Fa-f]{8}[-]?(?:[0-9A-Fa-f]{4}[-]?){3}[0-9A-Fa-f]{12}}).+$");
            if (match.Success)
            {
                features.Add(new Feature("LocationId", match.Groups[1].Value));
            }
        }

        var featureProfile = new SimpleFeatureProfile(features.ToArray());
        App.StartApplication(featureProfile, dataPath, new WpfResources(),
            new LegacyBranding(featureProfile.HasFeature(Features.Standalone)));
    }
}
