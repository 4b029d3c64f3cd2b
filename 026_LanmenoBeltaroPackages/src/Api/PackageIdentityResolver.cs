using NuGet.Packaging.Core;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Packages.API
{
    /// <summary>
    /// Pairs a package identity with the folders searched for its assemblies.
    /// </summary>
    public class PackageIdentityResolver
    {
        internal PackageIdentityResolver(PackageIdentity identity, IEnumerable<string> resolvePaths)
        {
            Identity = identity;
            ResolvePaths = resolvePaths;
        }

        /// <summary>
        /// Gets the package identity (name and version).
        /// </summary>
        public PackageIdentity Identity { get; }

        /// <summary>
        /// Gets the list of directories that the file resolver will search.  For packages that are loaded from
        /// source, this list typically has a single entry containing the path to where the feature AND its
        /// dependencies are stored together in the same directory.
        /// </summary>
        public IEnumerable<string> ResolvePaths { get; }
    }
}
