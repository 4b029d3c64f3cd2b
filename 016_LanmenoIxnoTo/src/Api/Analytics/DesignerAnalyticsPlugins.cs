using System;
using NuGet.Versioning;

namespace Lanmeno.IxnoTo.Api.Analytics
{
	/// <summary>
	/// Sends analytics relating to plugins
	/// </summary>
	public static class DesignerAnalyticsPlugins
	{
		#region Methods

		/// <summary>
		/// Filter made on the available tab
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void PluginFilterAvailable(this IDesignerAnalytics analytics) =>
			analytics.Track("PluginFilterAvailable");

		/// <summary>
		/// Filter made on the installed tab
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void PluginFilterInstalled(this IDesignerAnalytics analytics) =>
			analytics.Track("PluginFilterInstalled");

		/// <summary>
		/// A new plugin has been successfully installed
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="id">The id of the plugin</param>
		/// <param name="version">The version of the plugin</param>
		/// <param name="duration">The time taken to install</param>
		public static void PluginInstallSuccess(this IDesignerAnalytics analytics, string id, NuGetVersion version, TimeSpan duration) =>
			analytics.Track("PluginInstallSuccess", ("Id", id), ("Version", version.ToString()), ("InstallSeconds", Math.Round(duration.TotalSeconds)));

		/// <summary>
		/// An error occurred when trying to install a new plugin
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="id">The id of the plugin</param>
		/// <param name="version">The version of the plugin</param>
		/// <param name="exception">The exception</param>
		public static void PluginInstallError(this IDesignerAnalytics analytics, string id, NuGetVersion version, Exception exception) =>
			analytics.Track("PluginInstallError", ("Id", id), ("Version", version.ToString()), ("Message", exception.Message));

		/// <summary>
		/// A plugin has been successfully updated
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="id">The id of the plugin</param>
		/// <param name="oldVersion">The current version of the plugin</param>
		/// <param name="newVersion">The new version of the plugin</param>
		/// <param name="duration">The time taken to install</param>
		public static void PluginUpdateSuccess(this IDesignerAnalytics analytics, string id, NuGetVersion oldVersion, NuGetVersion newVersion, TimeSpan duration) =>
			analytics.Track("PluginUpdateSuccess", ("Id", id), ("OldVersion", oldVersion.ToString()), ("NewVersion", newVersion.ToString()), ("InstallSeconds", Math.Round(duration.TotalSeconds)));

		/// <summary>
		/// An error occurred when trying to update a plugin
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="id">The id of the plugin</param>
		/// <param name="oldVersion">The current version of the plugin</param>
		/// <param name="newVersion">The new version of the plugin</param>
		/// <param name="exception">The exception</param>
		public static void PluginUpdateError(this IDesignerAnalytics analytics, string id, NuGetVersion oldVersion, NuGetVersion newVersion, Exception exception) =>
			analytics.Track("PluginUpdateError", ("Id", id), ("OldVersion", oldVersion.ToString()), ("NewVersion", newVersion.ToString()), ("Message", exception.Message));

		/// <summary>
		/// A plugin has been successfully removed
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="id">The id of the plugin</param>
		/// <param name="version">The version of the plugin</param>
		public static void PluginRemoveSuccess(this IDesignerAnalytics analytics, string id, NuGetVersion version) =>
			analytics.Track("PluginRemoveSuccess", ("Id", id), ("Version", version.ToString()));

		/// <summary>
		/// An error occurred when trying to remove a plugin
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="id">The id of the plugin</param>
		/// <param name="version">The version of the plugin</param>
		/// <param name="exception">The exception</param>
		public static void PluginRemoveError(this IDesignerAnalytics analytics, string id, NuGetVersion version, Exception exception) =>
			analytics.Track("PluginRemoveError", ("Id", id), ("Version", version.ToString()), ("Message", exception.Message));

		#endregion
	}
}
