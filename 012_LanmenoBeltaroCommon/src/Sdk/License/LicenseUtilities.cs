using Newtonsoft.Json;
using Lanmeno.Beltaro.Common.SDK;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using System;
using System.Net;
using System.Net.Security;
using System.Threading.Tasks;
using System.Web;

namespace Lanmeno.Beltaro.Common.SDK.License
{
    /// <summary>
    /// Utilities for the licensing process
    /// </summary>
    public static class LicenseUtilities
    {
        /// <summary>
        /// Enum for the status of remotely retrieved license information
        /// </summary>
        public enum LicenseStatus
        {
            Success,
            Unverified,
            Unregistered,
        }

        /// <summary>
        /// Helper class to hold remotely retrieved license information
        /// </summary>
        public class RemoteLicenseInfo
        {
            /// <summary>
            /// Status is read as the enum name, such as "Unregistered", rather than as a number.
            /// </summary>
            [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
            public LicenseStatus Status { get; set; }
            public string License { get; set; }
        }

        /// <summary>
        /// Attempt to retrieve license information for a given e-mail address
        /// </summary>
        /// <param name="emailAddress">Address to retrieve information for</param>
        /// <returns><see cref="RemoteLicenseInfo"/> if successful; <c>null</c> otherwise</returns>
        public static async Task<RemoteLicenseInfo> GetRemoteLicenseInfoAsync(string emailAddress)
        {
            // An empty address is rejected the same way as a null one.
            if (string.IsNullOrEmpty(emailAddress))
            {
                throw new ArgumentNullException(nameof(emailAddress));
            }

            try
            {
                // The callback is attached to the process-wide ServicePointManager only for this
                // download and detached in the finally block, so it is removed even when the
                // request or deserialization throws.
                ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;

                using (var client = new CustomWebClient(60 * 1000))
                {
                    client.QueryString.Add("email", HttpUtility.UrlEncode(emailAddress));
                    // Network errors and timeouts propagate to the caller as exceptions.
                    string s = await client.DownloadStringTaskAsync(WebResources.RetrieveLicenseURL);
                    return JsonConvert.DeserializeObject<RemoteLicenseInfo>(s);
                }
            }
            finally
            {
                ServicePointManager.ServerCertificateValidationCallback -= ValidateServerCertificate;
            }
        }

        private static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts the server certificate only when the standard chain and name checks reported
            // no SSL policy errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
