using System;
using System.Collections.Generic;
using Mindscape.Raygun4Net;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.Beltaro.Analytics
{
    /// <summary>
    /// Handles logging to Raygun.
    /// </summary>
    public class RaygunLogger
    {
        private const string apiKey = "YOUR_RAYGUN_API_KEY";

        private static RaygunClient client;

        private static RaygunClient Client
        {
            get
            {
                // Built once on first use and shared by all instances; the licence read here is
                // kept for the life of the process, so a licence loaded later is not reflected.
                if (client == null)
                {
                    client = new RaygunClient(apiKey);
                    client.User = InstallationDetails.Instance.InstallationId;
                    client.ApplicationVersion = LocalResources.ApplicationVersion.ToString();
                    var license = Installation.License.LicenseManager.Instance.CurrentLicense;
                    // Without a licence only the installation id identifies the user.
                    if (license != null)
                        client.UserInfo = new Mindscape.Raygun4Net.Messages.RaygunIdentifierMessage(InstallationDetails.Instance.InstallationId)
                            {
                                UUID = license.Id,
                                FirstName = license.CompanyName,
                                FullName = license.UserName
                            };
                }

                return client;
            }
        }

        /// <summary>
        /// Logs an exception to Raygun, marking it as a handled exception.
        /// </summary>
        /// <param name="exception">The exception that was thrown.</param>
        /// <param name="source">The name of the component that raised the exception.</param>
        public void Send(Exception exception, string source)
        {
            if (exception == null)
                throw new ArgumentNullException("exception");

            // The source name becomes the report's only tag; the call returns without waiting for
            // the upload.
            Client.SendInBackground(exception, new List<string> { source });
        }
    }
}
