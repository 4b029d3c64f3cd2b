using System;

namespace Lanmeno.IxnoTo.Api.Analytics
{
	/// <summary>
	/// Sends analytics relating to debugging
	/// </summary>
	public static class DesignerAnalyticsDebugging
	{
		/// <summary>
		/// Enum for the different debug types
		/// </summary>
		public enum DebugType
		{
			/// <summary>
			/// Entire solution
			/// </summary>
			Solution,
			/// <summary>
			/// Process or function
			/// </summary>
			Process,
			/// <summary>
			/// Event handler
			/// </summary>
			Event,
			/// <summary>
			/// Service (AppServer only)
			/// </summary>
			Service
		}

		#region Methods

		/// <summary>
		/// Marks the enter of Debug Mode
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void DebugModeEnter(this IDesignerAnalytics analytics, DebugType debugType) =>
			analytics.Track("DebugModeEnter", ("Type", debugType.ToString()));

		/// <summary>
		/// Marks the exit of Debug Mode
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void DebugModeExit(this IDesignerAnalytics analytics, TimeSpan debugTime, DebugType debugType) =>
			analytics.Track("DebugModeExit", ("DebugSeconds", Math.Round(debugTime.TotalSeconds)), ("Type", debugType.ToString()));

		/// <summary>
		/// Marks the start of debugging
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void DebugStart(this IDesignerAnalytics analytics, DebugType debugType) =>
			analytics.Track("DebugStart", ("Type", debugType.ToString()));

		/// <summary>
		/// Marks the end of debugging
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void DebugStop(this IDesignerAnalytics analytics, DebugType debugType) =>
			analytics.Track("DebugStop", ("Type", debugType.ToString()));

		/// <summary>
		/// Marks the pause of debugging
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void DebugPause(this IDesignerAnalytics analytics, DebugType debugType) =>
			analytics.Track("DebugPause", ("Type", debugType.ToString()));

		/// <summary>
		/// Marks the resume of debugging
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void DebugResume(this IDesignerAnalytics analytics, DebugType debugType) =>
			analytics.Track("DebugResume", ("Type", debugType.ToString()));

		/// <summary>
		/// Marks the use of debug stepping
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void DebugStepInto(this IDesignerAnalytics analytics, DebugType debugType) =>
			analytics.Track("DebugStepInto", ("Type", debugType.ToString()));

		/// <summary>
		/// Marks the use of debug stepping
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void DebugStepOver(this IDesignerAnalytics analytics, DebugType debugType) =>
			analytics.Track("DebugStepOver", ("Type", debugType.ToString()));

		/// <summary>
		/// Marks the use of toggling breakpoint or logging
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void DebugToggleBreakpointOrLogging(this IDesignerAnalytics analytics, string type, string state) =>
            analytics.Track("DebugToggleExtension", ("Type", type), ("State", state));

        #endregion
    }
}
