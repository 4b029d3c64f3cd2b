using System;

namespace Lanmeno.IxnoTo.API.Analytics
{
    /// <summary>
    /// Individual analytics methods for Designer events relating to the application itself.
    /// </summary>
    public static class DesignerAnalyticsApplication
    {
        /// <summary>
        /// Analytics method to track the ApplicationStarted event.
        /// </summary>
        public static void ApplicationStarted(this IDesignerAnalytics analytics) => analytics.Track("ApplicationStarted");

        /// <summary>
        /// Analytics method to track the ApplicationClosed event.
        /// </summary>
        public static void ApplicationClosed(this IDesignerAnalytics analytics, TimeSpan sessionTime) => analytics.Track("ApplicationClosed", ("SessionMinutes", Math.Round(sessionTime.TotalMinutes)));

        /// <summary>
        /// Analytics method to track the ApplicationError event.
        /// </summary>
        public static void ApplicationError(this IDesignerAnalytics analytics, Exception exception) => analytics.Track("ApplicationError", ("Message", exception.ToString()));
    }
}
