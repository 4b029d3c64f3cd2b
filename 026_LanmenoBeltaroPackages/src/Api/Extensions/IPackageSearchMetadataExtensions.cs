/*
 * Lets NuGet search results be classified and filtered like installed packages. The tag checks
 * forward to the same Tags helpers that the IPackage extensions use, and SatisfiesSearch does a
 * case-insensitive substring match across id, title, description and tags.
 */
using System.Diagnostics.CodeAnalysis;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using Lanmeno.Beltaro.Packages.Api.Helpers;

namespace Lanmeno.Beltaro.Packages.Api.Extensions;

public static class IPackageSearchMetadataExtensions
{
    /// <summary>
    /// NotNullWhen(true) tells the compiler the out version is non-null whenever this returns true,
    /// so that branch needs no null check.
    /// </summary>
    internal static bool IsPlugin(this IPackageSearchMetadata package, [NotNullWhen(true)] out NuGetVersion? pluginInterfacesVersion) =>
        package.Tags.IsPlugin(out pluginInterfacesVersion);

    internal static bool IsStandardPlugin(this IPackageSearchMetadata package, [NotNullWhen(true)] out NuGetVersion? standardInterfacesVersion) =>
        package.Tags.IsStandardPlugin(out standardInterfacesVersion);

    internal static bool IsAsyncPlugin(this IPackageSearchMetadata package, [NotNullWhen(true)] out NuGetVersion? asyncInterfacesVersion) =>
        package.Tags.IsAsyncPlugin(out asyncInterfacesVersion);

    internal static bool HasPluginInterfacesReference(this IPackageSearchMetadata package, [NotNullWhen(true)] out NuGetVersion? pluginInterfacesVersion) =>
        package.Tags.HasPluginInterfacesReference(out pluginInterfacesVersion);

    internal static bool HasStandardInterfacesReference(this IPackageSearchMetadata package, [NotNullWhen(true)] out NuGetVersion? standardInterfacesVersion) =>
        package.Tags.HasStandardInterfacesReference(out standardInterfacesVersion);

    internal static bool HasAsyncInterfacesReference(this IPackageSearchMetadata package, [NotNullWhen(true)] out NuGetVersion? asyncInterfacesVersion) =>
        package.Tags.HasAsyncInterfacesReference(out asyncInterfacesVersion);

    internal static bool HasCompilationInterfacesReference(this IPackageSearchMetadata package, [NotNullWhen(true)] out NuGetVersion? compilationInterfacesVersion) =>
        package.Tags.HasCompilationInterfacesReference(out compilationInterfacesVersion);

    public static bool IsBreakingChange(this IPackageSearchMetadata package) =>
        package.Tags.IsBreakingChange();

    internal static bool IsObsolete(this IPackageSearchMetadata package) =>
        package.Tags.IsObsolete();

    internal static bool IsSolutionDependency(this IPackageSearchMetadata package) =>
        package.Tags.IsSolutionDependency();

    /// <summary>
    /// Returns true for a null or empty term; otherwise true if any field contains the term. A null
    /// package or null field counts as empty, so it matches only an empty trimmed term.
    /// </summary>
    internal static bool SatisfiesSearch(this IPackageSearchMetadata package, string searchTerm)
    {
        // Allow any empty or whitespace fallback search to return true.
        if (string.IsNullOrEmpty(searchTerm))
            return true;

        // Lowercasing and trimming here, with each field lowercased below, makes the match
        // case-insensitive: "  Json " becomes "json" and matches the id "My.Json.Tools". A
        // whitespace-only term trims to empty, and Contains of an empty string is true, so it
        // matches everything.
        searchTerm = searchTerm.ToLower().Trim();

        // Allow for ID, title, description, and tags to be partial matches on the search.
        return (package?.Identity?.Id ?? string.Empty).ToLower().Contains(searchTerm)
            || (package?.Title ?? string.Empty).ToLower().Contains(searchTerm)
            || (package?.Description ?? string.Empty).ToLower().Contains(searchTerm)
            || (package?.GetTags(false) ?? string.Empty).ToLower().Contains(searchTerm);
    }

    /// <summary>
    /// Passes the flag through to the Tags helper; SatisfiesSearch calls this with false.
    /// </summary>
    internal static string GetTags(this IPackageSearchMetadata package, bool includeBeltaroPackageTags) =>
        package.Tags.GetTags(includeBeltaroPackageTags);
}
