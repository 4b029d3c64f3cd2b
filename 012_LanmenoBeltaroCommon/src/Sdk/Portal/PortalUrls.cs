using System;

namespace Lanmeno.Beltaro.Common.Sdk.Portal
{
    /// <summary>
    /// A utility class for getting the URLs to the portal.
    /// </summary>
    public class PortalUrls
    {
        private const string DesignerReleaseUrl = "https://api.vendor.example/designer/v1/";
        private const string DesignerVNextUrl = "https://api.vendor.example/designer/vnext/";
        private const string ServerReleaseUrl = "https://api.vendor.example/server/v1/";
        private const string ServerVNextUrl = "https://api.vendor.example/server/vnext/";

        /// <summary>
        /// Gets the URL to the portal instance for the Designer depending on if a vNext or release build it being run.
        /// </summary>
        public static string GetBaseUrlForDesigner(bool isVNext)
        {
            // A configured portal URL overrides the built-in ones regardless of isVNext.
            if (!string.IsNullOrEmpty(Configuration.DesignerPortalUrl))
            {
                // A trailing slash is ensured because the login URLs append paths such as "login"
                // directly.
                return GetFormattedUrl(Configuration.DesignerPortalUrl);
            }

            return isVNext
                ? DesignerVNextUrl
                : DesignerReleaseUrl;
        }

        /// <summary>
        /// Gets the URL to the portal instance depending on the run type, and is an offline server or not.
        /// </summary>
        public static string GetBaseUrlForServer(bool isVNext, string offlineServerUrl)
        {
            // An offline server URL, when given, takes precedence over the built-in release and
            // vNext URLs.
            if (!string.IsNullOrEmpty(offlineServerUrl))
            {
                return GetFormattedUrl(offlineServerUrl);
            }

            return isVNext
                ? ServerVNextUrl
                : ServerReleaseUrl;
        }

        /// <summary>
        /// Gets the <see cref="DesignerLoginUrls"/> for the portal.
        /// </summary>
        public static DesignerLoginUrls CreateDesignerLoginUrls(string baseUrl)
        {
            return new DesignerLoginUrls(baseUrl);
        }

        public static string CreateServerLoginUrl(string baseUrl, string redirectUrl)
        {
            return ServerLoginUrls.GetLoginUrl(baseUrl, redirectUrl);
        }

        private static string GetFormattedUrl(string url)
        {
            return url.EndsWith("/")
                ? url
                : url + "/";
        }
    }
}
