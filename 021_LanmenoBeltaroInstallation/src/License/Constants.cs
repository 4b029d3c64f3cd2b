namespace Lanmeno.Beltaro.Installation.License
{
    /// <summary>
    /// Constants used in license properties.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Name of the license property that indicates whether custom updates are allowed.
        /// </summary>
        public const string AllowCustomUpdatesPropertyName = "AllowCustomUpdates";
        /// <summary>
        /// Name of the license property that indicates whether to allow analytics to be disabled.
        /// </summary>
        public const string AllowDisableAnalyticsPropertyName = "AllowDisableAnalytics";
    }
}
