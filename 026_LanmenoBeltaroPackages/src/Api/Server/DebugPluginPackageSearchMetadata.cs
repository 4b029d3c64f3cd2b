/*
 * Presents a debug plug-in package as NuGet search metadata. When a matching feed package is
 * supplied, it borrows that package's authors, description and tags. Identity and title always
 * come from the debug package, dependencies are always empty, and every other interface member
 * throws NotImplementedException.
 */
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Packages.Api.Extensions;

namespace Lanmeno.Beltaro.Packages.Api.Server
{
    /// <summary>
    /// Implementation of search metadata that can be used to create a fake package for debugging.
    /// </summary>
    internal class DebugPluginPackageSearchMetadata : IPackageSearchMetadata
    {
        /// <summary>
        /// Creates a package search metadata object out of the debug plug-in information,
        /// updating it with the existing package information if we have it.
        /// </summary>
        public DebugPluginPackageSearchMetadata(DebugPluginPackage debugPluginPackage,
            IPackageSearchMetadata existingPackage)
        {
            // existingPackage may be null, and each borrowed field then falls back to a fixed
            // default.
            Authors = existingPackage?.Authors ?? "Developer";
            // Empty, so no dependency groups are resolved for the debug package.
            DependencySets = Enumerable.Empty<PackageDependencyGroup>();
            // LocalResolvePaths lists matching runtime subfolders first and the debug folder last,
            // so with no runtimes folder this names the debug folder itself, e.g. a folder named
            // plugin gives "Debug plugin loaded from plugin."
            Description = existingPackage?.Description ?? "Debug plugin loaded from " +
                debugPluginPackage.LocalResolvePaths.First() + ".";
            // Identity and title come from the debug package even when an existing package is
            // supplied, so the id, version and display name follow the command-line options.
            Identity = debugPluginPackage.Identity;
            // Tags come from the existing package through GetTags(true); without one they are an
            // empty string.
            Tags = existingPackage?.GetTags(true) ?? string.Empty;
            Title = debugPluginPackage.Title;
        }

        #region IPackageSearchMetadata Properties and Methods

        public string Authors { get; }

        public IEnumerable<PackageDependencyGroup> DependencySets { get; }

        public string Description { get; }

        public PackageIdentity Identity { get; }

        public string Tags { get; }

        public string Title { get; }

        // The rest of these are unused in Beltaro

        public long? DownloadCount
        {
            // Reading any member from here down throws NotImplementedException, so consumers of
            // this object can rely only on the six properties above.
            get { throw new NotImplementedException(); }
        }

        public Uri IconUrl
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsListed
        {
            get { throw new NotImplementedException(); }
        }

        public NuGet.Packaging.LicenseMetadata LicenseMetadata
        {
            get { throw new NotImplementedException(); }
        }

        public Uri LicenseUrl
        {
            get { throw new NotImplementedException(); }
        }

        public string Owners
        {
            get { throw new NotImplementedException(); }
        }

        public Uri PackageDetailsUrl
        {
            get { throw new NotImplementedException(); }
        }

        public bool PrefixReserved
        {
            get { throw new NotImplementedException(); }
        }

        public Uri ProjectUrl
        {
            get { throw new NotImplementedException(); }
        }

        public Uri ReportAbuseUrl
        {
            get { throw new NotImplementedException(); }
        }

        public DateTimeOffset? Published
        {
            get { throw new NotImplementedException(); }
        }

        public bool RequireLicenseAcceptance
        {
            get { throw new NotImplementedException(); }
        }

        public string Summary
        {
            get { throw new NotImplementedException(); }
        }

        public IEnumerable<PackageVulnerabilityMetadata> Vulnerabilities
        {
            get { throw new NotImplementedException(); }
        }

        public Task<PackageDeprecationMetadata> GetDeprecationMetadataAsync()
        {
            throw new NotImplementedException();
        }

        public Task<IEnumerable<VersionInfo>> GetVersionsAsync()
        {
            throw new NotImplementedException();
        }

        public Uri ReadmeUrl
        {
            get { throw new NotImplementedException(); }
        }

        public IReadOnlyList<string> OwnersList
        {
            get { throw new NotImplementedException(); }
        }

        public string ReadmeFileUrl
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
    }
}
