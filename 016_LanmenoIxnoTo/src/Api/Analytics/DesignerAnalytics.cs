using Lanmeno.Analytics;

namespace Lanmeno.IxnoTo.Api.Analytics
{
	/// <summary>
	/// Sends analytics events
	/// </summary>
	public sealed class DesignerAnalytics : IDesignerAnalytics
	{
		#region Constructors

		/// <summary>
		/// Creates an instance of the DesignerAnalytics
		/// </summary>
		public DesignerAnalytics(string installationId)
		{
			// One client is created per instance and bound to the given installation id, so every
			// event and profile property from this instance goes to that installation.
			client = new AnalyticsClient("YOUR_ANALYTICS_TOKEN", installationId);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Tracks an event
		/// </summary>
		/// <param name="eventName">The event in your application that you want to register against</param>
		/// <param name="properties">The event properties that you want to register</param>
		public void Track(string eventName, params (string key, object value)[] properties) =>
			client.Track(eventName, properties);

		/// <summary>
		/// Sets profile properties for the designer
		/// </summary>
		/// <param name="profileProperties">The properties you want to add to the profile</param>
		public void SetProfileProperties(params (string key, object value)[] profileProperties) =>
			client.SetProfileProperties(profileProperties);

		#endregion

		#region Properties

		/// <summary>
		/// The analytics client
		/// </summary>
		private readonly AnalyticsClient client;

		#endregion
	}
}
