namespace Lanmeno.Beltaro.Server.API.Analytics
{
    /// <summary>
    /// Provides centralisation for the server's analytics tracking.
    /// </summary>
    public static class AnalyticsClient
    {
        /// <summary>
        /// Starts with an implementation that sends nothing, so calls work before SetClient is
        /// called.
        /// </summary>
        static IServerAnalytics client = new ServerAnalytics();

        /// <summary>
        /// Replaces the shared analytics target for the whole process; no locking is done.
        /// </summary>
        public static void SetClient(IServerAnalytics client) { AnalyticsClient.client = client; }
        public static IServerAnalytics Log { get { return client; } }
    }
}
