namespace Agent.ControlPanel.Cultures
{
    /// <summary>
    /// Looks up localized texts by key, for code that has only the key, such as the ErrorMessage of
    /// a validation attribute.
    /// </summary>
    public static class CultureResources
    {
        /// <summary>
        /// The branding's text wins, so a brand can reword any key; otherwise the text comes from
        /// Resources in its current culture. Returns null when neither knows the key.
        /// </summary>
        public static string LocalizedValueFor(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            // GetValue gives the key itself back when no branding is set, so that counts as not
            // found.
            var brandedValue = Branding.Branding.GetValue(key);
            if (!string.IsNullOrEmpty(brandedValue) && brandedValue != key)
            {
                return brandedValue;
            }

            return Resources.ResourceManager.GetString(key, Resources.Culture);
        }
    }
}
