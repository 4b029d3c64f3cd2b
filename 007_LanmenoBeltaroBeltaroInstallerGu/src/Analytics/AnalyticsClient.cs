namespace Lanmeno.Beltaro.BeltaroInstallerGui.Analytics
{
    /// <summary>
    /// Provides centralisation for application Analytics tracking.
    /// </summary>
    static class AnalyticsClient
    {
        /// <summary>
        /// Starts with a no-op implementation so calls work before SetClient is called.
        /// </summary>
        static IAnalytics client = new DisabledAnalytics();

        /// <summary>
        /// Replaces the shared analytics target for the whole process; no locking is done.
        /// </summary>
        internal static void SetClient(IAnalytics client) { AnalyticsClient.client = client; }
        internal static IAnalytics Log { get { return client; } }
    }
}
