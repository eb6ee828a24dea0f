namespace Agent.SnmpService.FeatureFlagging
{
    /// <summary>
    /// Tells whether the given feature is switched on for this installation.
    /// </summary>
    public interface IFeatureProfile
    {
        bool HasFeature(Feature feature);

        /// <summary>
        /// The profile's own instance of the feature, with its value; null when it is off.
        /// </summary>
        Feature GetFeature(Feature feature);
    }
}
