using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
 
namespace Agent.ControlPanel.Branding
{
    /// <summary>
    /// Helper class for work with icons.
    /// </summary>
    public static class IconUtilities
    {
        /// <summary>
        /// Gets the icon from a given resource in a assembly.
        /// </summary>
        /// <param name="assembly">Assembly to load resource from.</param>
        /// <param name="resourceName">The full resource path.</param>
        /// <returns>Highest resolution of the icon.</returns>
        public static ImageSource GetIconFromResource(Assembly assembly, string resourceName)
        {
            // Returns null if the resource name is not found, and the decoder then fails.
            using (var iconStream = assembly.GetManifestResourceStream(resourceName))
            {
                // OnLoad reads the whole image now, as the stream is closed before the frame is used.
                var iconDecoder = new IconBitmapDecoder(iconStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                // Takes the last frame, treated here as the highest resolution; an icon with no
                // frames would throw here.
                return iconDecoder.Frames[iconDecoder.Frames.Count - 1];
            }
        }
    }
}
