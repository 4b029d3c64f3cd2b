using System;
using Lanmeno.Licensing;

namespace Lanmeno.IxnoTo.UI.Windows.LicenseWindow.Add
{
    /// <summary>
    /// Installs a licence the user pastes in. The licence manager checks its signature; a licence
    /// that fails the check is not installed.
    /// </summary>
    internal sealed class AddLicenseViewModel
    {
        private readonly ILicenseManager licenseManager;

        public AddLicenseViewModel(ILicenseManager licenseManager, MainViewController controller, string licenseUrl)
        {
            this.licenseManager = licenseManager;
            LicenseUrl = licenseUrl;
        }

        /// <summary>
        /// Where the user gets a licence.
        /// </summary>
        public string LicenseUrl { get; }

        /// <summary>
        /// Installs the signed licence; returns the reason when it is refused, otherwise null.
        /// </summary>
        public string AddLicense(string signedLicense)
        {
            try
            {
                licenseManager.UpdateLicense(signedLicense.Trim());
                return null;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
