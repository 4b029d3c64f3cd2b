namespace Lanmeno.IxnoTo.Api.Analytics
{
	/// <summary>
	/// Action types for an editor opened event
	/// </summary>
	public enum EditorOpenedAction
    {
		/// <summary>
		/// Button has been pressed
		/// </summary>
		Button,
		/// <summary>
		/// Double clicked
		/// </summary>
		DoubleClick,
		/// <summary>
		/// Dropdown selection/arrows pressed
		/// </summary>
		Dropdown
    }

	/// <summary>
	/// Sends analytics relating to editors
	/// </summary>
	public static class DesignerAnalyticsEditors
    {
		#region Methods

		/// <summary>
		/// An editor has been opened
		/// </summary>
		/// <typeparam name="T">The type of the editor</typeparam>
		/// <param name="analytics">The analytics</param>
		/// <param name="action">The action taken to open the editor</param>
		public static void EditorOpened<T>(this IDesignerAnalytics analytics, EditorOpenedAction action) => analytics.EditorOpened(typeof(T), action);

		/// <summary>
		/// An editor has been opened
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="type">The type of the editor</param>
		/// <param name="action">The action taken to open the editor</param>
		public static void EditorOpened(this IDesignerAnalytics analytics, System.Type type, EditorOpenedAction action) =>
			analytics.Track("EditorOpened", ("Type", type.FullName), ("Action", action.ToString()));

		#endregion
	}
}
