/*
 * Reads Beltaro marker tags out of a NuGet package's tags string to tell what kind of package it
 * is and which interface versions it targets. It also strips those markers from the string. Each
 * marker has one compiled regex. The versioned markers share TryMatchVersion, which turns the
 * captured x.y.z into a NuGetVersion, while flag markers use a plain IsMatch. GetTags runs the
 * same regexes through Replace, and every public method treats a null tags string as empty.
 */
using NuGet.Versioning;
using System.Text.RegularExpressions;

namespace Lanmeno.Beltaro.Packages.Api.Helpers
{
    /// <summary>
    /// Provides methods to interrogate Beltaro NuGet package metadata.
    /// </summary>
    internal static class PackageMetadataHelpers
    {
        /// <summary>
        /// Each version tag needs three numeric parts after the prefix, so "Beltaro6_Plugin_1.2.3"
        /// captures "1.2.3". "Beltaro6_Plugin_Reference_1.2.3" does not match this pattern because a
        /// digit must follow "Plugin_", which keeps plugin and reference tags apart.
        /// </summary>
        private static readonly Regex beltaroPluginRegex = new(@"\bBeltaro6_Plugin_(\d+\.\d+\.\d+)\b", RegexOptions.Compiled);
        private static readonly Regex beltaroStandardPluginRegex = new(@"\bBeltaro6_Standard_(\d+\.\d+\.\d+)\b", RegexOptions.Compiled);
        private static readonly Regex beltaroAsyncPluginRegex = new(@"\bBeltaro6_Async_(\d+\.\d+\.\d+)\b", RegexOptions.Compiled);
        private static readonly Regex beltaroPluginReferenceRegex = new(@"\bBeltaro6_Plugin_Reference_(\d+\.\d+\.\d+)\b", RegexOptions.Compiled);
        private static readonly Regex beltaroStandardPluginReferenceRegex = new(@"\bBeltaro6_Standard_Reference_(\d+\.\d+\.\d+)\b", RegexOptions.Compiled);
        private static readonly Regex beltaroAsyncPluginReferenceRegex = new(@"\bBeltaro6_Async_Reference_(\d+\.\d+\.\d+)\b", RegexOptions.Compiled);
        /// <summary>
        /// Unlike the other reference tags, this tag has no "_Reference_" segment, yet
        /// HasCompilationInterfacesReference reads it as a reference version.
        /// </summary>
        private static readonly Regex compilationRegex = new(@"\bBeltaro6_Compilation_(\d+\.\d+\.\d+)\b", RegexOptions.Compiled);
        /// <summary>
        /// Flag tags carry no version, and the word boundaries stop them matching inside a longer
        /// word such as "Beltaro6_ObsoleteX".
        /// </summary>
        private static readonly Regex obsoletePluginRegex = new(@"\bBeltaro6_Obsolete\b", RegexOptions.Compiled);
        private static readonly Regex breakingChangePluginRegex = new(@"\bBeltaro6_BreakingChange\b", RegexOptions.Compiled);
        private static readonly Regex solutionDependencyRegex = new(@"\bBeltaro6_SolutionDependency\b", RegexOptions.Compiled);

        /// <summary>
        /// Only the first matching tag counts, so "Beltaro6_Plugin_1.0.0 Beltaro6_Plugin_2.0.0"
        /// yields 1.0.0.
        /// </summary>
        public static bool IsPlugin(this string tags, out NuGetVersion pluginInterfacesVersion)
        {
            return TryMatchVersion(beltaroPluginRegex, tags, out pluginInterfacesVersion);
        }

        public static bool IsStandardPlugin(this string tags, out NuGetVersion standardInterfacesVersion)
        {
            return TryMatchVersion(beltaroStandardPluginRegex, tags, out standardInterfacesVersion);
        }

        public static bool IsAsyncPlugin(this string tags, out NuGetVersion asyncInterfacesVersion)
        {
            return TryMatchVersion(beltaroAsyncPluginRegex, tags, out asyncInterfacesVersion);
        }

        public static bool HasPluginInterfacesReference(this string tags, out NuGetVersion pluginInterfacesVersion)
        {
            return TryMatchVersion(beltaroPluginReferenceRegex, tags, out pluginInterfacesVersion);
        }

        public static bool HasStandardInterfacesReference(this string tags, out NuGetVersion standardInterfacesVersion)
        {
            return TryMatchVersion(beltaroStandardPluginReferenceRegex, tags, out standardInterfacesVersion);
        }

        public static bool HasAsyncInterfacesReference(this string tags, out NuGetVersion asyncInterfacesVersion)
        {
            return TryMatchVersion(beltaroAsyncPluginReferenceRegex, tags, out asyncInterfacesVersion);
        }

        public static bool HasCompilationInterfacesReference(this string tags, out NuGetVersion compilationInterfacesVersion)
        {
            return TryMatchVersion(compilationRegex, tags, out compilationInterfacesVersion);
        }

        /// <summary>
        /// Flag checks report presence only, and null or empty tags give false.
        /// </summary>
        public static bool IsObsolete(this string tags)
        {
            return obsoletePluginRegex.IsMatch(tags ?? string.Empty);
        }

        public static bool IsBreakingChange(this string tags)
        {
            return breakingChangePluginRegex.IsMatch(tags ?? string.Empty);
        }

        public static bool IsSolutionDependency(this string tags)
        {
            return solutionDependencyRegex.IsMatch(tags ?? string.Empty);
        }

        public static string GetTags(this string tags, bool includeBeltaroPackageTags)
        {
            // Regex.Replace throws on a null input, so null is normalised first and the method
            // then returns an empty string rather than null.
            if (tags == null)
            {
                tags = string.Empty;
            }

            // The plain plugin tag is removed only when includeBeltaroPackageTags is false. Every
            // marker handled below is removed whatever the flag says.
            if (!includeBeltaroPackageTags)
            {
                tags = beltaroPluginRegex.Replace(tags, string.Empty);
            }
            // Replace removes only the tag text, so the separators around it stay. For example, "a
            // Beltaro6_Obsolete b" becomes "a  b".
            tags = beltaroStandardPluginRegex.Replace(tags, string.Empty);
            // Unlike the Is and Has checks, which read only the first match, Replace removes every
            // occurrence. Because a digit must follow each versioned prefix, removing Standard or
            // Async tags leaves their Reference tags in place for the later calls.
            tags = beltaroAsyncPluginRegex.Replace(tags, string.Empty);
            tags = beltaroPluginReferenceRegex.Replace(tags, string.Empty);
            tags = beltaroStandardPluginReferenceRegex.Replace(tags, string.Empty);
            tags = beltaroAsyncPluginReferenceRegex.Replace(tags, string.Empty);
            tags = compilationRegex.Replace(tags, string.Empty);
            tags = obsoletePluginRegex.Replace(tags, string.Empty);
            tags = breakingChangePluginRegex.Replace(tags, string.Empty);
            tags = solutionDependencyRegex.Replace(tags, string.Empty);

            return tags;
        }

        private static bool TryMatchVersion(Regex versionRegex, string tags, out NuGetVersion matchedVersion)
        {
            // A null tags string is matched as empty, so the method returns false with a null
            // version instead of throwing.
            var match = versionRegex.Match(tags ?? string.Empty);
            if (match.Success)
            {
                // Group 1 holds the x.y.z text. Since the pattern captures no label, the parsed
                // version never has a prerelease part; "1.2.3" gives 1.2.3. A part too large for
                // an int makes Parse throw rather than return false.
                matchedVersion = NuGetVersion.Parse(match.Groups[1].Value);
                return true;
            }
            matchedVersion = null;
            return false;
        }
    }
}
