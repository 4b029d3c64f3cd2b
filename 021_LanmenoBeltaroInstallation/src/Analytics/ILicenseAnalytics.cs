using System;

namespace Lanmeno.Beltaro.Installation.Analytics
{
    /// <summary>
    /// Provides a feature for sending analytics about license events.
    /// </summary>
    public interface ILicenseAnalytics
    {
        /// <summary>
        /// Sends analytics informing that the application license change was successful.
        /// </summary>
        /// <param name="oldLicenseId">Original license ID.</param>
        /// <param name="newLicenseId">New license ID.</param>
        void LicenseChangeSuccess(string oldLicenseId, string newLicenseId);
        /// <summary>
        /// Sends analytics informing that the application license change was unsuccessful.
        /// </summary>
        /// <param name="exception">Exception indicating the cause.</param>
        void LicenseChangeError(Exception exception);
    }
}
