using System;

namespace Lanmeno.IxnoTo.Api.Analytics
{
    /// <summary>
    /// Sends analytics relating to licenses
    /// </summary>
    public static class DesignerAnalyticsLicenses
    {
        #region Methods

        /// <summary>
        /// License successfully changed
        /// </summary>
        /// <param name="analytics">The analytics</param>
        /// <param name="oldLicenseId">The old license id</param>
        /// <param name="newLicenseId">The new license id</param>
        /// <param name="userName">The user name for the license</param>
        /// <param name="companyName">The company name for the license</param>
        public static void LicenseChangeSuccess(this IDesignerAnalytics analytics, string oldLicenseId, string newLicenseId, string userName, string companyName)
        {
            // The profile is updated before the event is tracked. Null values become empty
            // strings, and the user name is stored as both Name and LicenseUserName.
            analytics.SetProfileProperties(("Name", userName ?? string.Empty),
		                                   ("LicenseId", newLicenseId ?? string.Empty),
		                                   ("LicenseUserName", userName ?? string.Empty),
		                                   ("LicenseCompanyName", companyName ?? string.Empty));
            // Both license ids are sent with the event, so a change from no license is recorded
            // with an empty OldLicenseId.
            analytics.Track("LicenseChangeSuccess", ("OldLicenseId", oldLicenseId ?? string.Empty),
		                                            ("NewLicenseId", newLicenseId ?? string.Empty));
		}

		/// <summary>
		/// Marks the failure of a license change
		/// </summary>
		/// <param name="analytics">The analytics</param>
		/// <param name="exception">The exception</param>
		public static void LicenseChangeError(this IDesignerAnalytics analytics, Exception exception) =>
            analytics.Track("LicenseChangeError", ("Message", exception.ToString()));

        #endregion
    }
}
