using System;
using NuGet.Versioning;

namespace Lanmeno.IxnoTo.Api.Analytics
{
	/// <summary>
	/// Sends analytics relating to solution dependencies
	/// </summary>
	public static class DesignerAnalyticsSolutionDependencies
	{
		#region Methods

		/// <summary>
		/// A new dependency has been successfully installed
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="id">The id of the plugin</param>
		/// <param name="oldVersion">The current version of the dependency</param>
		/// <param name="newVersion">The new version of the dependency</param>
		/// <param name="duration">The time taken to install</param>
		public static void SolutionDependencyUpdateSuccess(this IDesignerAnalytics analytics, string id, NuGetVersion oldVersion, NuGetVersion newVersion, TimeSpan duration) =>
			analytics.Track("SolutionDependencyUpdateSuccess", ("Id", id), ("OldVersion", oldVersion.ToString()), ("NewVersion", newVersion.ToString()), ("InstallSeconds", Math.Round(duration.TotalSeconds)));

		/// <summary>
		/// An error occurred when trying to install a new dependency
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="id">The id of the plugin</param>
		/// <param name="oldVersion">The current version of the dependency</param>
		/// <param name="newVersion">The new version of the dependency</param>
		/// <param name="exception">The exception</param>
		public static void SolutionDependencyUpdateError(this IDesignerAnalytics analytics, string id, NuGetVersion oldVersion, NuGetVersion newVersion, Exception exception) =>
			analytics.Track("SolutionDependencyUpdateError", ("Id", id), ("OldVersion", oldVersion.ToString()), ("NewVersion", newVersion.ToString()), ("Message", exception.Message));

		#endregion
	}
}
