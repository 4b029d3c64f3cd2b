using System;

namespace Lanmeno.IxnoTo.Api.Analytics
{
    /// <summary>
    /// Raygun client for the designer
    /// </summary>
    public static class DesignerRaygunClient
    {
        #region Methods

        /// <summary>
        /// Sets the client to be used by the designer
        /// </summary>
        /// <param name="client">The client that the designer is to use</param>
        public static void SetClient(IDesignerRaygunLogger client) =>
			Logger = client ?? throw new ArgumentNullException(nameof(client));

		#endregion

		#region Properties

		/// <summary>
		/// An object that allows logging exceptions
		/// </summary>
		public static IDesignerRaygunLogger Logger { get; private set; } = new DisabledDesignerRaygunLogger();

		#endregion

		#region Model

		/// <summary>
		/// Disabled Raygun logger
		/// </summary>
		private class DisabledDesignerRaygunLogger : IDesignerRaygunLogger
        {
            /// <summary>
            /// Sends an error to Raygun
            /// </summary>
            /// <param name="exception">The exception that has occurred</param>
            public void Send(Exception exception) { }
        }

        #endregion
    }
}
