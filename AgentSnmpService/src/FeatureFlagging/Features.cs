/*
 * Declares each feature flag once as a static readonly Feature built from its name, for passing to
 * a feature profile's HasFeature or GetFeature.
 */
namespace Agent.SnmpService.FeatureFlagging
{
    /// <summary>
    /// Named flags, checked per installation through IFeatureProfile.HasFeature.
    /// </summary>
    public static class Features
    {
        public static readonly Feature CreateAccount = new Feature("CreateAccount");
        public static readonly Feature Standalone = new Feature("Standalone");
        public static readonly Feature Setup = new Feature("Setup");
        public static readonly Feature LocationId = new Feature("LocationId");
    }
}
