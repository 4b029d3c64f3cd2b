/*
 * Answers the same marker and dependency questions for locally found packages, reading tags and
 * dependency groups from each package's nuspec. A null package or nuspec gives null tags, so
 * IsBeltaroPackage and IsObsoletePackage return false.
 */
using NuGet.Frameworks;
using NuGet.Packaging.Core;
using NuGet.Protocol;
using Lanmeno.Beltaro.Packages.API.Helpers;

namespace Lanmeno.Beltaro.Packages.API.Extensions
{
    internal static class LocalPackageInfoExtensions
    {
        public static bool IsBeltaroPackage(this LocalPackageInfo package)
        {
            return PackageMetadataHelpers.IsBeltaroPackage(package?.Nuspec?.GetTags());
        }

        public static bool IsObsoletePackage(this LocalPackageInfo package)
        {
            return PackageMetadataHelpers.IsObsoletePackage(package?.Nuspec?.GetTags());
        }

        public static PackageDependency[] GetDependencies(this LocalPackageInfo package, NuGetFramework framework)
        {
            return PackageMetadataHelpers.GetDependencies(package?.Nuspec?.GetDependencyGroups(), framework);
        }
    }
}
