using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lanmeno.Beltaro.Packages.API.Helpers
{
    /// <summary>
    /// Marker tags are matched as whole words, so "BeltaroPluginX" does not count as the plugin
    /// marker.
    /// </summary>
    internal static class PackageMetadataHelpers
    {
        private static readonly Regex beltaroPluginRegex = new Regex(@"\bBeltaroPlugin\b", RegexOptions.Compiled);
        private static readonly Regex obsoletePluginRegex = new Regex(@"\bBeltaroObsolete\b", RegexOptions.Compiled);
        private static readonly Regex breakingChangePluginRegex = new Regex(@"\bBeltaroBreakingChange\b", RegexOptions.Compiled);

        public static bool IsBeltaroPackage(string tags)
        {
            return beltaroPluginRegex.IsMatch(tags ?? string.Empty);
        }

        public static bool IsObsoletePackage(string tags)
        {
            return obsoletePluginRegex.IsMatch(tags ?? string.Empty);
        }

        public static bool IsBreakingChangePackage(string tags)
        {
            return breakingChangePluginRegex.IsMatch(tags ?? string.Empty);
        }

        public static PackageDependency[] GetDependencies(IEnumerable<PackageDependencyGroup> dependencyGroups, NuGetFramework framework)
        {
            // Picks the dependency group nearest to the framework. With no compatible group, or
            // null groups, it returns an empty array instead of null.
            return NuGetFrameworkUtility.GetNearest(dependencyGroups, framework)?.Packages?.ToArray() ?? new PackageDependency[0];
        }

        /// <summary>
        /// The obsolete and breaking-change markers are always removed. The plugin marker is kept
        /// only when includeBeltaroPackageTags is true. Removal leaves the surrounding whitespace in
        /// place.
        /// </summary>
        public static string GetBeltaroPackageTags(string tags, bool includeBeltaroPackageTags)
        {
            // Normalizes null to empty, so the result is never null.
            tags = tags ?? string.Empty;

            if (IsBeltaroPackage(tags) && !includeBeltaroPackageTags)
            {
                tags = beltaroPluginRegex.Replace(tags, string.Empty);
            }

            if (IsObsoletePackage(tags))
            {
                tags = obsoletePluginRegex.Replace(tags, string.Empty);
            }

            if (IsBreakingChangePackage(tags))
            {
                tags = breakingChangePluginRegex.Replace(tags, string.Empty);
            }

            return tags;
        }
    }
}
