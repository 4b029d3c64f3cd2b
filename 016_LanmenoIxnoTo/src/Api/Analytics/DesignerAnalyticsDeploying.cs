using System;

namespace Lanmeno.IxnoTo.Api.Analytics
{
	/// <summary>
	/// Sends analytics relating to deploying solutions
	/// </summary>
	public static class DesignerAnalyticsDeploying
	{
		#region Methods

		/// <summary>
		/// Marks the opening of the deploy window
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void DeployWindowOpened(this IDesignerAnalytics analytics) =>
			analytics.Track("DeployWindowOpened");

		/// <summary>
		/// Marks a get server from the deploy window
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void GetServer(this IDesignerAnalytics analytics) =>
			analytics.Track("GetServer");

		/// <summary>
		/// Marks a selection of a server
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void AboutServer(this IDesignerAnalytics analytics) =>
			analytics.Track("AboutServer");

		/// <summary>
		/// Marks the addition of a server
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void ServerAdded(this IDesignerAnalytics analytics) =>
			analytics.Track("ServerAdded");

		/// <summary>
		/// Marks a deploy from the deploy window
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="openServer">Did the deploy close the window and open the server in the browser?</param>
		public static void DeployButtonClicked(this IDesignerAnalytics analytics, bool openServer) =>
			analytics.Track("DeployButtonClicked", ("OpenServer", openServer));

		/// <summary>
		/// Marks the start of deploy
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="deployBytes">The size of the deployment</param>
		public static void DeployStarted(this IDesignerAnalytics analytics, long deployBytes) =>
			analytics.Track("DeployStarted", ("DeployBytes", deployBytes));

		/// <summary>
		/// Marks the end of deploy
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="exception">If an error occurred the reason is passed to the deploy error</param>
		/// <param name="deployTime">The time taken to deploy</param>
		public static void DeployError(this IDesignerAnalytics analytics, Exception exception, TimeSpan deployTime) =>
			analytics.Track("DeployError", ("Message", exception.Message), ("DeploySeconds", Math.Round(deployTime.TotalSeconds)));

		/// <summary>
		/// Marks the end of deploy
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="deployTime">The time taken to deploy</param>
		public static void DeploySuccess(this IDesignerAnalytics analytics, TimeSpan deployTime) =>
			analytics.Track("DeploySuccess", ("DeploySeconds", Math.Round(deployTime.TotalSeconds)));

		#endregion
	}
}
