using Lanmeno.Beltaro.Common.SDK.Helpers;

namespace Lanmeno.Beltaro.Server.Core
{
    /// <summary>
    /// Static Configuration class for the web server.
    /// </summary>
    public static class Configuration
    {
        /// <summary>
        /// The thumbprint of the certificate the web server uses for HTTPS, from the current
        /// user's personal certificate store.
        /// Set the CertificateThumbprint appSetting to use a certificate of your own.
        /// Default: empty (a self-signed certificate is made when the server starts)
        /// </summary>
        public static string CertificateThumbprint
        {
            get { return ConfigurationHelpers.GetConfigValue(string.Empty, "CertificateThumbprint"); }
        }
    }
}
