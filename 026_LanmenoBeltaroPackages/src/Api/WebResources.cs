using Lanmeno.Beltaro.Installation.Helpers;

namespace Lanmeno.Beltaro.Packages.Api
{
    /// <summary>
    /// Contains the code needed to access all web-hosted resources.
    /// </summary>
    public static class WebResources
    {
        /// <summary>
        /// Gets the public NuGet package source URI.
        /// </summary>
        public static string PublicNuGetUri
        {
            get
            {
                // The configured value overrides the public NuGet v3 index.
                return ConfigurationHelpers.GetConfigValue<string>("https://api.nuget.org/v3/index.json", "PublicNuGetUri");
            }
        }

        /// <summary>
        /// Gets the Beltaro shared package source URI.
        /// </summary>
        public static string BeltaroSharedNuGetUri
        {
            get
            {
                // The configured value overrides the built-in shared feed address.
                return ConfigurationHelpers.GetConfigValue<string>("https://nuget.vendor.example/beltaro-shared/api/v3/index.json", "BeltaroSharedNuGetUri");
            }
        }

        /// <summary>
        /// Gets the Lanmeno shared package source URI.
        /// </summary>
        public static string LanmenoSharedNuGetUri
        {
            get
            {
                // The configured value overrides the built-in shared feed address.
                return ConfigurationHelpers.GetConfigValue<string>("https://nuget.vendor.example/shared/api/v3/index.json", "LanmenoSharedNuGetUri");
            }
        }
    }
}
