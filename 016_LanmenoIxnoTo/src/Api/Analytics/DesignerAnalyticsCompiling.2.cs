using System;

namespace Lanmeno.IxnoTo.API.Analytics
{
    /// <summary>
    /// Individual analytics methods for Designer events relating to compiling.
    /// </summary>
    public static class DesignerAnalyticsCompiling
    {
        /// <summary>
        /// Analytics method to track the CompileStarted event.
        /// </summary>
        public static void CompileStarted(this IDesignerAnalytics analytics) => analytics.Track("CompileStarted");

        /// <summary>
        /// Analytics method to track the CompileError event.
        /// </summary>
        public static void CompileError(this IDesignerAnalytics analytics, Exception exception) => analytics.Track("CompileError", ("Message", exception.Message));

        /// <summary>
        /// Analytics method to track the CompileSuccess event.
        /// </summary>
        public static void CompileSuccess(this IDesignerAnalytics analytics, TimeSpan compileTime) => analytics.Track("CompileSuccess", ("CompileSeconds", Math.Round(compileTime.TotalSeconds)));
    }
}
