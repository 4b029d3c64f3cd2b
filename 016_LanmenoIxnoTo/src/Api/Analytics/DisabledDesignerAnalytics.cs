namespace Lanmeno.IxnoTo.Api.Analytics
{
    /// <summary>
    /// Analytics provider that does nothing
    /// </summary>
    public sealed class DisabledDesignerAnalytics : IDesignerAnalytics
    {
        #region IDesignerAnalytics

        /// <summary>
        /// Ignores the profile properties
        /// </summary>
        /// <param name="properties">The event properties that you want to register</param>
        public void SetProfileProperties(params (string key, object value)[] properties) { }

        /// <summary>
        /// Ignores the event
        /// </summary>
        /// <param name="eventName">The event in your application that you want to register against</param>
        /// <param name="properties">The event properties that you want to register</param>
        public void Track(string eventName, params (string key, object value)[] properties) { }

        #endregion
    }
}
