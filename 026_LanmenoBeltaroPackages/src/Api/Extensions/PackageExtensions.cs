/*
 * Recognizes Beltaro plugin packages by a BeltaroPlugin tag, and works out the range of plugin
 * versions such a package accepts from its dependency on a plugin framework package. All three
 * public methods rely on the same tag test: the version overload adds the dependency lookup, and
 * the tag method removes the marker.
 */
using NuGet;
using System.Text.RegularExpressions;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.Beltaro.Packages.API.Extensions
{
    internal static class PackageExtensions
    {
        /// <summary>
        /// The word boundaries mean "ui BeltaroPlugin" matches but "BeltaroPlugins" does not; the
        /// compiled instance is shared by every call.
        /// </summary>
        private static readonly Regex BeltaroPluginRegex = new Regex(@"\bBeltaroPlugin\b", RegexOptions.Compiled);

        #region Public methods

        public static bool IsBeltaroPackage(this IPackage package)
        {
            // Null tags are treated as empty, so a package without tags is never a Beltaro
            // package.
            return BeltaroPluginRegex.IsMatch(package.Tags ?? string.Empty);
        }

        /// <summary>
        /// Untagged packages give false and a null spec. A tagged package must depend on one of the
        /// two plugin packages, or an exception is thrown.
        /// </summary>
        public static bool IsBeltaroPackage(this IPackage packageToQuery, out IVersionSpec pluginVersionSpec)
        {
            if (!packageToQuery.IsBeltaroPackage())
            {
                pluginVersionSpec = null;
                return false;
            }

            // Common is looked up first, and UI is tried only when Common is absent, so Common
            // wins if a package depends on both.
            PackageDependency pluginDependency = packageToQuery.FindDependency("Lanmeno.Beltaro.Plugin.Common", LocalResources.FrameworkVersion);
            if (pluginDependency == null)
                pluginDependency = packageToQuery.FindDependency("Lanmeno.Beltaro.Plugin.UI", LocalResources.FrameworkVersion);

            if (pluginDependency == null)
                throw new System.Exception(string.Format("Cannot locate plugin dependency in {0}.",
                                            packageToQuery.Id));

            pluginVersionSpec = TransformBeltaroPackageVersionSpec(pluginDependency.VersionSpec);

            return true;
        }

        public static string GetBeltaroPackageTags(this IPackage package)
        {
            if (!package.IsBeltaroPackage())
                return package.Tags;

            // Only the marker token is removed and the spaces around it stay: "ui BeltaroPlugin
            // tools" becomes "ui  tools". Untagged packages get their tags back unchanged, even
            // when null.
            return BeltaroPluginRegex.Replace(package.Tags ?? string.Empty, string.Empty);
        }

        #endregion

        #region Private methods

        // Determines a plugin version range to match based on the major and minor version 
        // numbers of the specified plugin dependency version.
        private static IVersionSpec TransformBeltaroPackageVersionSpec(IVersionSpec pluginDependencyVersionSpec)
        {
            // Require a minimum patchnumber of 0 for a match
            return new VersionSpec()
            {
                MinVersion = new SemanticVersion(pluginDependencyVersionSpec.MinVersion.Version.Major, pluginDependencyVersionSpec.MinVersion.Version.Minor, 0, 0),
                IsMinInclusive = true,
                // Allow a match with any later minor version of the same major version
                MaxVersion = new SemanticVersion(pluginDependencyVersionSpec.MinVersion.Version.Major, int.MaxValue, 0, 0),
                IsMaxInclusive = true
            };
        }

        #endregion
    }
}
