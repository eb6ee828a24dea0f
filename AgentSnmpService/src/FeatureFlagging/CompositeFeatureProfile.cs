using System.Linq;

namespace Agent.SnmpService.FeatureFlagging
{
    /// <summary>
    /// A feature is on when any of the profiles has it; the first profile that has it gives it.
    /// </summary>
    public class CompositeFeatureProfile : IFeatureProfile
    {
        private readonly IFeatureProfile[] _profiles;

        public CompositeFeatureProfile(IFeatureProfile[] profiles)
        {
            _profiles = profiles;
        }

        public bool HasFeature(Feature feature)
        {
            return _profiles.Any(p => p.HasFeature(feature));
        }

        public Feature GetFeature(Feature feature)
        {
            return _profiles.Select(p => p.GetFeature(feature)).FirstOrDefault(f => f != null);
        }
    }
}
