using System;

namespace Lanmeno.IxnoTo.API.Analytics
{
    /// <summary>
    /// Individual analytics methods for Designer events relating to editors.
    /// </summary>
    public static class DesignerAnalyticsEditors
    {
        /// <summary>
        /// Analytics method to track the EditorOpened event.
        /// </summary>
        public static void EditorOpened<T>(this IDesignerAnalytics analytics, EditorOpenedAction action) => analytics.EditorOpened(typeof(T), action);

        /// <summary>
        /// Analytics method to track the EditorOpened event.
        /// </summary>
        public static void EditorOpened(this IDesignerAnalytics analytics, Type type, EditorOpenedAction action)
            => analytics.Track("EditorOpened", ("Type", type.FullName), ("Action", action.ToString()));
    }
}
