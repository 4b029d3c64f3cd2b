using System.Reflection;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;

namespace Lanmeno.Beltaro.Packages.Api.Extensions;

internal static class FrameworkNameExtensions
{
    private const string FallbackTargetPlatform = "Windows7.0";

    /// <summary>
    /// The entry assembly's platform is read once per process and shared by every conversion.
    /// </summary>
    private static readonly Lazy<(string, Version)> platformLoader = new(() =>
    {
        // An exe's target platform is stored in its metadata (e.g. [assembly: TargetPlatform("Windows10.1.0")])
        var entryAssemblyTargetPlatform = Assembly.GetEntryAssembly()?.GetCustomAttributes(true)?.OfType<TargetPlatformAttribute>()?.Select(tp => tp.PlatformName)?.FirstOrDefault();

        // If the exe has no platform it has been built with .NET prior to 5.
        // In that case replace it with a fallback Windows platform.
        var platform = entryAssemblyTargetPlatform ?? FallbackTargetPlatform;

        // Based on version extraction from https://github.com/NuGet/NuGet.Client/blob/9a7b5e0fba35b1cbefc96ae7c7e750ac137f0475/src/NuGet.Clients/NuGet.PackageManagement.UI/UI/DetailControlModels/DetailedPackageMetadata.cs#L79
        var versionRegex = @"\d(.*)";
        // Everything from the first digit onward is the version. For example, "Windows10.0.19041"
        // splits into "Windows" and 10.0.19041, and "Windows" on its own gives "Windows" with
        // version 0.0.
        var versionMatch = Regex.Match(platform, versionRegex);

        return versionMatch.Success
            ? (platform[..versionMatch.Index], new Version(versionMatch.Value))
            // Fallback case when target platform doesn't include a version component (which is possible).
            : (platform, new Version());
    });

    public static NuGet.Frameworks.NuGetFramework ToNuGetFramework(this FrameworkName frameworkName) =>
        new(frameworkName.Identifier, frameworkName.Version, platformLoader.Value.Item1, platformLoader.Value.Item2);
}
