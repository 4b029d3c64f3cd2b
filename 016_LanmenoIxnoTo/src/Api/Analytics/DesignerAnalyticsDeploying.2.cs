using System;

namespace Lanmeno.IxnoTo.API.Analytics
{
    /// <summary>
    /// Individual analytics methods for Designer events relating to deployment.
    /// </summary>
    public static class DesignerAnalyticsDeploying
    {
        /// <summary>
        /// Analytics method to track the DeployWindowOpened event.
        /// </summary>
        public static void DeployWindowOpened(this IDesignerAnalytics analytics) => analytics.Track("DeployWindowOpened");

        /// <summary>
        /// Analytics method to track the GetServer event.
        /// </summary>
        public static void GetServer(this IDesignerAnalytics analytics) => analytics.Track("GetServer");

        /// <summary>
        /// Analytics method to track the AboutServer event.
        /// </summary>
        public static void AboutServer(this IDesignerAnalytics analytics) => analytics.Track("AboutServer");

        /// <summary>
        /// Analytics method to track the ServerAdded event.
        /// </summary>
        public static void ServerAdded(this IDesignerAnalytics analytics) => analytics.Track("ServerAdded");

        /// <summary>
        /// Analytics method to track the DeployButtonClicked event.
        /// </summary>
        public static void DeployButtonClicked(this IDesignerAnalytics analytics, bool openServer) => analytics.Track("DeployButtonClicked", ("OpenServer", openServer));

        /// <summary>
        /// Analytics method to track the DeployStarted event.
        /// </summary>
        public static void DeployStarted(this IDesignerAnalytics analytics, long deployBytes) => analytics.Track("DeployStarted", ("DeployBytes", deployBytes));

        /// <summary>
        /// Analytics method to track the DeployError event.
        /// </summary>
        public static void DeployError(this IDesignerAnalytics analytics, Exception exception, TimeSpan deployTime) => analytics.Track("DeployError", ("Message", exception.Message), ("DeploySeconds", Math.Round(deployTime.TotalSeconds)));

        /// <summary>
        /// Analytics method to track the DeploySuccess event.
        /// </summary>
        public static void DeploySuccess(this IDesignerAnalytics analytics, TimeSpan deployTime) => analytics.Track("DeploySuccess", ("DeploySeconds", Math.Round(deployTime.TotalSeconds)));
    }
}
