/*
 * Extension methods that answer marker-tag, dependency and text-search questions about package
 * search metadata by passing its tags or dependency sets to PackageMetadataHelpers. A null package
 * yields null tags, which the helpers treat as empty, so the marker checks then return false.
 * SatisfiesSearch reuses GetBeltaroPackageTags so that marker tags never count as search hits.
 */
using NuGet.Frameworks;
using NuGet.Packaging.Core;
using NuGet.Protocol.Core.Types;
using Lanmeno.Beltaro.Packages.API.Helpers;

namespace Lanmeno.Beltaro.Packages.API.Extensions
{
    public static class IPackageSearchMetadataExtensions
    {
        internal static bool IsBeltaroPackage(this IPackageSearchMetadata package)
        {
            return PackageMetadataHelpers.IsBeltaroPackage(package?.Tags);
        }

        internal static bool IsObsoletePackage(this IPackageSearchMetadata package)
        {
            return PackageMetadataHelpers.IsObsoletePackage(package?.Tags);
        }

        public static bool IsBreakingChangePackage(this IPackageSearchMetadata package)
        {
            return PackageMetadataHelpers.IsBreakingChangePackage(package?.Tags);
        }

        internal static PackageDependency[] GetDependencies(this IPackageSearchMetadata package, NuGetFramework framework)
        {
            return PackageMetadataHelpers.GetDependencies(package.DependencySets, framework);
        }

        internal static bool SatisfiesSearch(this IPackageSearchMetadata package, string searchTerm)
        {
            // A null or empty term matches every package.
            if (string.IsNullOrEmpty(searchTerm))
            {
                return true;
            }

            // Matching is a case-insensitive substring test. A whitespace-only term trims to
            // empty, and every string contains the empty string, so it matches everything too.
            var lowercaseSearchTerm = searchTerm.ToLower().Trim();

            // Fields are tried in order: Id, Title, Description, then tags without any marker. For
            // example, the term "Grid " becomes "grid" and matches Id "My.DataGrid".
            return ((package?.Identity?.Id) ?? string.Empty).ToLower().Contains(lowercaseSearchTerm) ||
                ((package?.Title) ?? string.Empty).ToLower().Contains(lowercaseSearchTerm) ||
                ((package?.Description) ?? string.Empty).ToLower().Contains(lowercaseSearchTerm) ||
                ((package?.GetBeltaroPackageTags(false)) ?? string.Empty).ToLower().Contains(lowercaseSearchTerm);
        }

        internal static string GetBeltaroPackageTags(this IPackageSearchMetadata package, bool includeBeltaroPackageTags)
        {
            return PackageMetadataHelpers.GetBeltaroPackageTags(package?.Tags, includeBeltaroPackageTags);
        }
    }
}
