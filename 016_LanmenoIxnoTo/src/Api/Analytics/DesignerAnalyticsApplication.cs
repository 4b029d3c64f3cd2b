using System;

namespace Lanmeno.IxnoTo.Api.Analytics
{
	/// <summary>
	/// Application tracking methods for the designer analytics
	/// </summary>
	public static class DesignerAnalyticsApplication
	{
		#region Methods

		/// <summary>
		/// Marks the application as started
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void ApplicationStarted(this IDesignerAnalytics analytics) =>
			analytics.Track("ApplicationStarted");

        /// <summary>
        /// Marks the application as closed
        /// </summary>
        /// <param name="analytics">The analytics</param>
        /// <param name="sessionTime">The total session time</param>
        public static void ApplicationClosed(this IDesignerAnalytics analytics, TimeSpan sessionTime) =>
			analytics.Track("ApplicationClosed", ("SessionMinutes", Math.Round(sessionTime.TotalMinutes)));

		/// <summary>
		/// Logs the fact that an error occurred
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="exception">The exception</param>
		public static void ApplicationError(this IDesignerAnalytics analytics, Exception exception) =>
			analytics.Track("ApplicationError", ("Message", exception.ToString()));

		#endregion
	}
}
