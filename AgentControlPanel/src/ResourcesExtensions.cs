/*
 * Copies every entry of newResources into dictionary, replacing values under matching keys and
 * adding new ones; other existing keys stay.
 */
using System.Windows;

namespace Agent.ControlPanel
{
    public static class ResourcesExtensions
    {
        public static void OverrideResources(
                this ResourceDictionary dictionary,
                ResourceDictionary newResources)
        {
            foreach (var key in newResources.Keys)
            {
                dictionary[key] = newResources[key];
            }
        }
    }
}
