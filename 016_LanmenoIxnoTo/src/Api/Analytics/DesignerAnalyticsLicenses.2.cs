using System;

namespace Lanmeno.IxnoTo.API.Analytics
{
    /// <summary>
    /// Individual analytics methods for Designer events relating to licensing.
    /// </summary>
    public static class DesignerAnalyticsLicenses
    {
        /// <summary>
        /// Analytics method to track the LicenseChangeSuccess event and update the profile with license information.
        /// </summary>
        public static void LicenseChangeSuccess(this IDesignerAnalytics analytics, string oldLicenseId, string newLicenseId, string userName, string companyName)
        {
            // Null arguments are replaced with empty strings so every profile property is always
            // sent. The profile is updated before the event is tracked. The user name fills both
            // Name and LicenseUserName.
            analytics.SetProfileProperties(("Name", userName ?? string.Empty), ("LicenseId", newLicenseId ?? string.Empty), ("LicenseUserName", userName ?? string.Empty), ("LicenseCompanyName", companyName ?? string.Empty));
            // Both license ids are always included. A missing old or new id is sent as an empty
            // string rather than null.
            analytics.Track("LicenseChangeSuccess", ("OldLicenseId", oldLicenseId ?? string.Empty), ("NewLicenseId", newLicenseId ?? string.Empty));
        }

        /// <summary>
        /// Analytics method to track the LicenseChangeError event.
        /// </summary>
        public static void LicenseChangeError(this IDesignerAnalytics analytics, Exception exception) => analytics.Track("LicenseChangeError", ("Message", exception.ToString()));
    }
}
