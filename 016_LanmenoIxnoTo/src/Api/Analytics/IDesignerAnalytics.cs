namespace Lanmeno.IxnoTo.Api.Analytics
{
	/// <summary>
	/// Analytics client for registering events and profiles against a service.
	/// </summary>
	public interface IDesignerAnalytics
    {
		/// <summary>
		/// Register additional attributes for this installation
		/// </summary>
		/// <param name="profileProperties">Attributes to be registered under a specific installation</param>
		void SetProfileProperties(params (string key, object value)[] profileProperties);

		/// <summary>
		/// Tracks an event
		/// </summary>
		/// <param name="eventName">The event in your application that you want to register against</param>
		/// <param name="properties">The event properties that you want to register</param>
		void Track(string eventName, params(string key, object value)[] properties);
	}
}
