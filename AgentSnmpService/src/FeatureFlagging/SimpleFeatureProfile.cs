using System.Linq;

namespace Agent.SnmpService.FeatureFlagging
{
    /// <summary>
    /// The features given at construction are on; every other feature is off.
    /// </summary>
    public class SimpleFeatureProfile : IFeatureProfile
    {
        private readonly Feature[] _features;

        public SimpleFeatureProfile(Feature[] features)
        {
            _features = features;
        }

        public bool HasFeature(Feature feature)
        {
            return _features.Contains(feature);
        }

        public Feature GetFeature(Feature feature)
        {
            return _features.FirstOrDefault(f => f.Equals(feature));
        }
    }
}
