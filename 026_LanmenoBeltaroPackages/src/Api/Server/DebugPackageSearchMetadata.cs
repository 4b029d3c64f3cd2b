/*
 * Presents a debug plugin loaded from a local path as NuGet search metadata, so it can sit
 * alongside feed packages. Descriptive text is copied from an existing feed entry when one is
 * passed, with fallbacks to the debug settings otherwise. Only identity, authors, description,
 * title, tags and dependency sets are filled in. Every other interface member throws
 * NotSupportedException, so callers must read only those six.
 */
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Packages.API.Extensions;

namespace Lanmeno.Beltaro.Packages.API.Server
{
    class DebugPackageSearchMetadata : IPackageSearchMetadata
    {
        /// <summary>
        /// existingPackage may be null, for example a debug plugin with no feed entry. In that case
        /// Authors becomes "Developer", and Description and Title come from debugPackage.
        /// </summary>
        public DebugPackageSearchMetadata(DebugPackageSettings debugPackage, IPackageSearchMetadata existingPackage)
        {
            Authors = existingPackage?.Authors ?? "Developer";
            // The debug package reports no dependency groups, even when the feed entry has some.
            DependencySets = Enumerable.Empty<PackageDependencyGroup>();
            Description = existingPackage?.Description ?? $"Debug plugin loaded from {debugPackage.Path}.";
            // Identity always comes from the debug settings and never from existingPackage, so the
            // local build's id and version are the ones shown.
            Identity = debugPackage.Identity;
            // Called without the null-conditional used on the lines around it. Any null handling
            // is left to the extension method.
            Tags = existingPackage.GetBeltaroPackageTags(includeBeltaroPackageTags: true);
            Title = existingPackage?.Title ?? debugPackage.Title;
        }

        public string Authors { get; }
        public IEnumerable<PackageDependencyGroup> DependencySets { get; }
        public string Description { get; }
        public PackageIdentity Identity { get; }
        public string Tags { get; }
        public string Title { get; }

        /// <summary>
        /// From here to the end, each member throws when read or called, including both async
        /// methods.
        /// </summary>
        public long? DownloadCount => throw new NotSupportedException();

        public Uri IconUrl => throw new NotSupportedException();

        public bool IsListed => throw new NotSupportedException();

        public LicenseMetadata LicenseMetadata => throw new NotSupportedException();

        public Uri LicenseUrl => throw new NotSupportedException();

        public string Owners => throw new NotSupportedException();

        public Uri PackageDetailsUrl => throw new NotSupportedException();

        public bool PrefixReserved => throw new NotSupportedException();

        public Uri ProjectUrl => throw new NotSupportedException();

        public Uri ReportAbuseUrl => throw new NotSupportedException();

        public DateTimeOffset? Published => throw new NotSupportedException();

        public bool RequireLicenseAcceptance => throw new NotSupportedException();

        public string Summary => throw new NotSupportedException();

        public IEnumerable<PackageVulnerabilityMetadata> Vulnerabilities => throw new NotSupportedException();

        public Uri ReadmeUrl => throw new NotSupportedException();

        public IReadOnlyList<string> OwnersList => throw new NotSupportedException();

        public string ReadmeFileUrl => throw new NotSupportedException();

        public Task<PackageDeprecationMetadata> GetDeprecationMetadataAsync()
        {
            throw new NotSupportedException();
        }

        public Task<IEnumerable<VersionInfo>> GetVersionsAsync()
        {
            throw new NotSupportedException();
        }
    }
}
