using System;

namespace Lanmeno.IxnoTo.Api.Analytics
{
	/// <summary>
	/// Sends analytics relating to solutions
	/// </summary>
	public static class DesignerAnalyticsSolutions
    {
        #region Methods

        /// <summary>
        /// Marks the successful opening of a solution
        /// </summary>
        /// <param name="analytics">The analytics</param>
        /// <param name="loadTime">The time taken to load</param>
        public static void SolutionLoaded(this IDesignerAnalytics analytics, TimeSpan loadTime) =>
			analytics.Track("SolutionLoaded", ("LoadSeconds", Math.Round(loadTime.TotalSeconds)));

		/// <summary>
		/// Marks the successful saving of a solution
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="saveTime">The time taken to save</param>
		public static void SolutionSaved(this IDesignerAnalytics analytics, TimeSpan saveTime) =>
			analytics.Track("SolutionSaved", ("SaveSeconds", Math.Round(saveTime.TotalSeconds)));

		/// <summary>
		/// Marks the successful creation of a solution
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void SolutionCreated(this IDesignerAnalytics analytics) =>
			analytics.Track("SolutionCreated");

		/// <summary>
		/// Marks the successful creation of a folder
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void FolderCreated(this IDesignerAnalytics analytics) =>
			analytics.Track("FolderCreated");

		/// <summary>
		/// Marks the successful creation of a custom type
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void CustomTypeCreated(this IDesignerAnalytics analytics) =>
			analytics.Track("CustomTypeCreated");

		/// <summary>
		/// Marks the successful import of a custom type
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void CustomTypeImported(this IDesignerAnalytics analytics) =>
			analytics.Track("CustomTypeImported");

		/// <summary>
		/// Marks the successful creation of a process
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void ProcessCreated(this IDesignerAnalytics analytics) =>
			analytics.Track("ProcessCreated");

		/// <summary>
		/// Marks the successful creation of a service
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="typeName">The typename</param>
		public static void ServiceCreated(this IDesignerAnalytics analytics, string typeName) =>
			analytics.Track("ServiceCreated", ("Type", typeName));

		/// <summary>
		/// Marks the successful creation of a function
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="typeName">The typename</param>
		public static void FunctionCreated(this IDesignerAnalytics analytics, string typeName) =>
			analytics.Track("FunctionCreated", ("Type", typeName));

		/// <summary>
		/// Marks the searching of a solution
		/// </summary>
		/// <param name="analytics">The analytics</param>
		public static void SolutionSearched(this IDesignerAnalytics analytics) =>
			analytics.Track("SolutionSearch");

		/// <summary>
		/// Marks the visiting of a help URL
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="url">The URL visited</param>
		public static void Help(this IDesignerAnalytics analytics, string url) =>
			analytics.Track("Help", ("Url", url));

		#endregion
	}
}
