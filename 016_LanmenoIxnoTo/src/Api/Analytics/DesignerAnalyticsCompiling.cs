using System;

namespace Lanmeno.IxnoTo.Api.Analytics
{
	/// <summary>
	/// Sends analytics relating to compiling solutions
	/// </summary>
	public static class DesignerAnalyticsCompiling
	{
		#region Methods

		/// <summary>
		/// Marks the start of a compile
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void CompileStarted(this IDesignerAnalytics analytics) =>
			analytics.Track("CompileStarted");

		/// <summary>
		/// Marks a failed compile
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="exception">The exception</param>
		public static void CompileError(this IDesignerAnalytics analytics, Exception exception) =>
			analytics.Track("CompileError", ("Message", exception.Message));

		/// <summary>
		/// Marks a successful compile
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="compileTime">The time taken to compile</param>
		public static void CompileSuccess(this IDesignerAnalytics analytics, TimeSpan compileTime) =>
			analytics.Track("CompileSuccess", ("CompileSeconds", Math.Round(compileTime.TotalSeconds)));

		#endregion
	}
}
