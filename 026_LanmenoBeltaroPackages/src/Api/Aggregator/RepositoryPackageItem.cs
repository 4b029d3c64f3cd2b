/*
 * Wraps a locally installed NuGet package for one target framework, exposing its identity, a
 * display title, the directories that hold its lib files, and an entry for the dependency
 * resolver. Search paths, dependencies and the resolver package are built lazily, so the first
 * access does the work and later accesses reuse the cached result. IsBeltaroPackage reports
 * whether the package is a plugin and, if it is, turns its plugin dependency's version range into
 * a range that accepts any later minor version within the same major version.
 */
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Protocol;
using NuGet.Resolver;
using NuGet.Versioning;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using Lanmeno.Beltaro.Packages.API.Extensions;

namespace Lanmeno.Beltaro.Packages.API.Aggregator
{
    internal class RepositoryPackageItem
    {
        private readonly LocalPackageInfo localPackage;
        private readonly FrameworkName frameworkVersion;
        private readonly Lazy<string[]> searchPaths;
        private readonly Lazy<PackageDependency[]> dependencies;
        private readonly Lazy<ResolverPackage> resolverPackage;

        public RepositoryPackageItem(LocalPackageInfo localPackage, FrameworkName frameworkVersion)
        {
            this.localPackage = localPackage ?? throw new ArgumentNullException(nameof(localPackage));
            // The title falls back to the package id when the nuspec title is null or empty.
            Title = string.IsNullOrEmpty(this.localPackage.Nuspec.GetTitle()) ? this.localPackage.Nuspec.GetId() : this.localPackage.Nuspec.GetTitle();
            this.frameworkVersion = frameworkVersion;
            searchPaths = new Lazy<string[]>(() => GetSearchPaths());
            // Dependencies are read once, on first use, for the framework given at construction.
            // IsBeltaroPackage and ResolverPackage share this cached array.
            dependencies = new Lazy<PackageDependency[]>(() => this.localPackage.GetDependencies(frameworkVersion.ToNuGetFramework()));
            resolverPackage = new Lazy<ResolverPackage>(() => new ResolverPackage(this.localPackage.Identity.Id, this.localPackage.Identity.Version, dependencies.Value, true, false));
        }

        public PackageIdentity Identity { get => localPackage.Identity; }
        public string Title { get; }
        public string[] SearchPaths { get => searchPaths.Value; }
        public ResolverPackage ResolverPackage { get => resolverPackage.Value; }

        /// <summary>
        /// For a package that is not a Beltaro package, the method returns false with a null range
        /// and isObsolete set to false.
        /// </summary>
        public bool IsBeltaroPackage(out VersionRange pluginVersionRange, out bool isObsolete)
        {
            if (!localPackage.IsBeltaroPackage())
            {
                pluginVersionRange = null;
                isObsolete = false;
                return false;
            }
            PackageDependency pluginDependency = null;
            // The Common dependency wins over the UI one when a package lists both. A package
            // marked as Beltaro with neither throws rather than returning false.
            pluginDependency = dependencies.Value.FirstOrDefault(d => d.Id == "Lanmeno.Beltaro.Plugin.Common");
            if (pluginDependency == null)
                pluginDependency = dependencies.Value.FirstOrDefault(d => d.Id == "Lanmeno.Beltaro.Plugin.UI");
            if (pluginDependency == null) 
                throw new Exception($"Cannot locate plugin dependency in [{Identity}].");
            pluginVersionRange = TransformBeltaroPackageVersionRange(pluginDependency.VersionRange);
            isObsolete = localPackage.IsObsoletePackage();
            return true;
        }

        /// <summary>
        /// Picks the lib group nearest to the framework and keeps only the entries that exist on
        /// disk. It returns their distinct directories, or an empty array when no group matches.
        /// </summary>
        private string[] GetSearchPaths()
        {
            var searchPaths = new HashSet<string>();
            // Lib item names are relative paths, so they are resolved against the folder that
            // contains the package file.
            var packageDirectory = Path.GetDirectoryName(this.localPackage.Path);
            Action<IEnumerable<FrameworkSpecificGroup>> addFiles = (files) => {
                var items = files.GetNearest(this.frameworkVersion.ToNuGetFramework())?.Items?
                    .Select(fileName => Path.Combine(packageDirectory, fileName))
                    .Where(filePath => File.Exists(filePath))
                    .Select(filePath => Path.GetDirectoryName(filePath))
                    .Distinct();
                if (items != null)
                    searchPaths.AddRange(items);
            };
            // The reader is disposed right after the lib items are read, and no other item groups
            // are consulted.
            using (PackageReaderBase packageReader = this.localPackage.GetReader())
            {
                addFiles(packageReader.GetLibItems());
            }
            return searchPaths.ToArray();
        }
        /// <summary>
        /// Only the lower bound's major and minor parts are used, and the upper bound and patch are
        /// discarded. For example, [2.3.1, 3.0.0) becomes [2.3.0, 2.2147483647.0] with both ends
        /// inclusive, so 2.9 matches but 3.0 does not.
        /// </summary>
        private static VersionRange TransformBeltaroPackageVersionRange(VersionRange pluginDependencyVersionRange)
        {
            return new VersionRange(
                new NuGetVersion(((VersionRangeBase)pluginDependencyVersionRange).MinVersion.Version.Major, ((VersionRangeBase)pluginDependencyVersionRange).MinVersion.Version.Minor, 0, 0),
                true,
                new NuGetVersion(((VersionRangeBase)pluginDependencyVersionRange).MinVersion.Version.Major, int.MaxValue, 0, 0),
                true);
        }
    }
}
