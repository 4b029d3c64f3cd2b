using System;
using Lanmeno.Analytics;

namespace Lanmeno.IxnoTo.Api.Analytics
{
    /// <summary>
    /// Sends errors to Raygun
    /// </summary>
    public class DesignerRaygunLogger : IDesignerRaygunLogger
    {
        #region Constructors

        /// <summary>
        /// Creates an instance of the DesignerRaygunLogger
        /// </summary>
        public DesignerRaygunLogger(string installationId, Version applicationVersion, string licenceId, string userName, string companyName)
			=> logger = new RaygunLogger(new RaygunProfile(installationId, applicationVersion, licenceId, userName, companyName));

		#endregion

		#region Methods

		/// <summary>
		/// Sends an error to Raygun
		/// </summary>
		/// <param name="exception">The exception that has occurred</param>
		public void Send(Exception exception) => logger.Send(exception, "Designer");

        #endregion

        #region Properties

        /// <summary>
        /// The Raygun logger
        /// </summary>
        private readonly RaygunLogger logger;

        #endregion
    }
}
