using NuGet.Packaging.Core;

namespace Lanmeno.Beltaro.Packages.Api
{
    /// <summary>
    /// A package Beltaro can load: either a package restored from a feed or a plug-in being debugged
    /// from a local directory.
    /// </summary>
    internal interface IPackage
    {
        /// <summary>
        /// Gets the package identity (name and version).
        /// </summary>
        PackageIdentity Identity { get; }

        /// <summary>
        /// Gets the package's display name.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets the package's tags, which carry the Beltaro plugin and interface version markers.
        /// </summary>
        string Tags { get; }

        /// <summary>
        /// Gets the directories holding the package's own assemblies.
        /// </summary>
        string[] LocalResolvePaths { get; }

        /// <summary>
        /// Gets the directories holding the assemblies of the package's dependencies.
        /// </summary>
        string[] DependencyResolvePaths { get; }
    }
}
