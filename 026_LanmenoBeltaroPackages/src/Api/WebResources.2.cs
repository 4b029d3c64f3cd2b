/*
 * Supplies the package feed index URLs from configuration. Each is looked up by key together with
 * a built-in address, and the lookup runs again on every read because the properties are
 * expression-bodied.
 */
using Lanmeno.Beltaro.Packages.API.Helpers;

namespace Lanmeno.Beltaro.Packages.API
{
    static class WebResources
    {
        public static string PluginReleaseNuGetURL => ConfigurationHelpers.GetConfigValue<string>("http://packagefeed.example/beltaro-api/api/v3/index.json", "PluginReleaseNuGetURL");
        public static string PublicNuGetURL => ConfigurationHelpers.GetConfigValue<string>("https://api.nuget.org/v3/index.json", "PublicNuGetURL");
        public static string LanmenoSharedNugetURL => ConfigurationHelpers.GetConfigValue<string>("http://packagefeed.example/shared/api/v3/index.json", "LanmenoSharedNugetURL");
    }
}
