using System;

namespace Lanmeno.IxnoTo.Api.Analytics
{
    /// <summary>
    /// Analytics client for the designer
    /// </summary>
    public static class DesignerAnalyticsClient
    {
        #region Methods
        
        /// <summary>
        /// Sets the client to be used by the designer
        /// </summary>
        /// <param name="analytics">The client that the designer is to use</param>
        public static void SetClient(IDesignerAnalytics analytics) =>
			Log = analytics ?? throw new ArgumentNullException(nameof(analytics));

        #endregion

        #region Properties

        /// <summary>
        /// Log analytics events
        /// </summary>
        public static IDesignerAnalytics Log { get; private set; } = new DisabledDesignerAnalytics();
        
		#endregion
	}
}
