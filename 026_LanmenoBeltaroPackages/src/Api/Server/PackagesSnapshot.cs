/*
 * An immutable record of one package listing, together with the URI and prerelease setting it was
 * fetched with, stamped with its local creation time.
 */
using NuGet.Protocol.Core.Types;
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Packages.Api.Server
{
    internal class PackagesSnapshot
    {
        public PackagesSnapshot(IEnumerable<IPackageSearchMetadata> packages, string packagesUri, bool allowPrereleasePackages)
        {
            Timestamp = DateTime.Now;
            // Copies the input into a new list, so later changes to the source collection do not
            // alter the snapshot.
            Packages = new List<IPackageSearchMetadata>(packages);
            PackagesUri = packagesUri;
            AllowPrereleasePackages = allowPrereleasePackages;
        }

        public DateTime Timestamp { get; }

        public IReadOnlyCollection<IPackageSearchMetadata> Packages { get; }

        public string PackagesUri { get; }

        public bool AllowPrereleasePackages { get; }
    }
}
