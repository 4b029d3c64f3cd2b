using System;

namespace Lanmeno.IxnoTo.API.Analytics
{
    /// <summary>
    /// Individual analytics methods for Designer events relating to debugging.
    /// </summary>
    public static class DesignerAnalyticsDebugging
    {
        /// <summary>
        /// Analytics method to track the DebugModeEnter event.
        /// </summary>
        public static void DebugModeEnter(this IDesignerAnalytics analytics, string debugType) => analytics.Track("DebugModeEnter", ("Type", debugType));

        /// <summary>
        /// Analytics method to track the DebugModeExit event.
        /// </summary>
        public static void DebugModeExit(this IDesignerAnalytics analytics, TimeSpan debugTime, string debugType) => analytics.Track("DebugModeExit", ("DebugSeconds", Math.Round(debugTime.TotalSeconds)), ("Type", debugType));

        /// <summary>
        /// Analytics method to track the DebugStart event.
        /// </summary>
        public static void DebugStart(this IDesignerAnalytics analytics, string debugType) => analytics.Track("DebugStart", ("Type", debugType));

        /// <summary>
        /// Analytics method to track the DebugStop event.
        /// </summary>
        public static void DebugStop(this IDesignerAnalytics analytics, string debugType) => analytics.Track("DebugStop", ("Type", debugType));

        /// <summary>
        /// Analytics method to track the DebugPause event.
        /// </summary>
        public static void DebugPause(this IDesignerAnalytics analytics, string debugType) => analytics.Track("DebugPause", ("Type", debugType));

        /// <summary>
        /// Analytics method to track the DebugResume event.
        /// </summary>
        public static void DebugResume(this IDesignerAnalytics analytics, string debugType) => analytics.Track("DebugResume", ("Type", debugType));

        /// <summary>
        /// Analytics method to track the DebugStepInto event.
        /// </summary>
        public static void DebugStepInto(this IDesignerAnalytics analytics, string debugType) => analytics.Track("DebugStepInto", ("Type", debugType));

        /// <summary>
        /// Analytics method to track the DebugStepOver event.
        /// </summary>
        public static void DebugStepOver(this IDesignerAnalytics analytics, string debugType) => analytics.Track("DebugStepOver", ("Type", debugType));

        /// <summary>
        /// Analytics method to track the DebugToggleExtension event for breakpoints or logging.
        /// </summary>
        public static void DebugToggleBreakpointOrLogging(this IDesignerAnalytics analytics, string type, string state) => analytics.Track("DebugToggleExtension", ("Type", type), ("State", state));
    }
}
