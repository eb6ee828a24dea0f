using Agent.ControlPanel.Cultures;
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Media;

namespace Agent.ControlPanel.Branding
{
    /// <summary>
    /// When used in the main process, the branding is loaded from the entry assembly on first use of any member.
    /// When using this class from inside libraries, be sure to have called the <see cref="SetSource(IBranding)"/> first.
    /// </summary>
    public static class Branding
    {
        /// <summary>
        /// Guards only the first load; after that reads go straight through the volatile field
        /// without taking the lock.
        /// </summary>
        private static readonly object SyncObject = new Object();

        /// <summary>
        /// Gets the name of the application
        /// </summary>
        public static String ApplicationName
        {
            get
            {
                EnsureResourcesLoaded();
                return _branding.ApplicationName;
            }
        }

        /// <summary>
        /// Gets the name of the agent application
        /// </summary>
        public static String AgentApplicationName
        {
            get
            {
                EnsureResourcesLoaded();
                return _branding.AgentApplicationName;
            }
        }

        /// <summary>
        /// Gets the icon
        /// </summary>
        public static ImageSource Icon
        {
            get
            {
                EnsureResourcesLoaded();
                return _branding.Icon;
            }
        }

        /// <summary>
        /// Sets the branding to use
        /// </summary>
        /// <param name="branding">Branding to use</param>
        public static void SetSource(IBranding branding)
        {
            // Replaces any branding already loaded, and is not locked, so call it before other
            // members are first used.
            _branding = branding;
        }

        /// <summary>
        /// Change the culture used within the localized resource collection to the specified culture.
        /// </summary>
        /// <param name="culture">The new culture to use</param>
        public static void ChangeCulture(CultureInfo culture)
        {
            // Unlike the getters this does not trigger loading, so calling it before any branding
            // is set or loaded throws a NullReferenceException.
            _branding.SetCulture(culture);
        }

        /// <summary>
        /// Gets the value of a resource with the specified name
        /// </summary>
        /// <param name="key">Name of resource</param>
        /// <returns>Value of the resource</returns>
        public static string GetValue(string key)
        {
            // Before any branding is set or loaded, the key itself comes back as the value, and
            // this call does not trigger loading.
            return _branding == null ? key : _branding.LocalizedValueFor(key);
        }

        /// <summary>
        /// Makes sure branding resources has been loaded
        /// </summary>
        private static void EnsureResourcesLoaded()
        {
            EnsureResourcesLoadedFrom(Assembly.GetEntryAssembly());
        }

        /// <summary>
        /// Makes sure specified branding resources exists
        /// </summary>
        /// <param name="assembly">Branding assembly</param>
        private static void EnsureResourcesLoadedFrom(Assembly assembly)
        {
            // Double-checked locking: the outer test skips the lock once loaded, the inner test
            // stops two threads that both saw null from each creating an instance.
            if (_branding == null)
            {
                lock (SyncObject)
                {
                    if (_branding == null)
                    {
                        _branding = LoadResourcesFromAssembly(assembly);
                    }
                }
            }
        }

        /// <summary>
        /// Internal method to load the ressources
        /// </summary>
        /// <param name="assembly">Assembly to laod from</param>
        /// <returns>branding</returns>
        private static IBranding LoadResourcesFromAssembly(Assembly assembly)
        {
            // Only public types of the entry assembly are searched; the check does not exclude
            // IBranding itself or abstract types, which Activator cannot instantiate.
            var brandings = assembly
                            .GetExportedTypes()
                            .Where(t => typeof(IBranding).IsAssignableFrom(t))
                            .ToList();

            // Exactly one implementation is required so the choice is never ambiguous.
            if (brandings.Count > 1)
            {
                throw new NotSupportedException(string.Format(Resources.MultipleIBrandingImplementations, assembly.GetName()));
            }

            if (brandings.Count == 0)
            {
                throw new NotSupportedException(string.Format(Resources.CannotFindIBrandingImplementation, assembly.GetName()));
            }

            // Needs a public parameterless constructor.
            return (IBranding)Activator.CreateInstance(brandings.Single());
        }

        /// <summary>
        /// Volatile so a thread that skips the lock sees the fully published instance.
        /// </summary>
        private static volatile IBranding _branding;
    }
}
