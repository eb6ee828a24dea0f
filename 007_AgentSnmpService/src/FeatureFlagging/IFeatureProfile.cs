namespace Agent.SnmpService.FeatureFlagging
{
    /// <summary>
    /// Tells whether the given feature is switched on for this installation.
    /// </summary>
    public interface IFeatureProfile
    {
        bool HasFeature(Feature feature);
    }
}
