/*
 * Describes one locally installed NuGet package for a chosen target framework and works out, on
 * demand, which directories hold its assemblies and those of its dependencies. Lazy fields defer
 * the work: the dependency list feeds the resolver package, and the resolver packages of the
 * shared package collection feed a NuGet resolution whose results map back to those packages' own
 * local paths. Local paths come from the runtimes folder, tried per runtime identifier in fallback
 * order, plus the lib folder nearest the target framework; only files present on disk contribute a
 * directory.
 */
using Microsoft.Extensions.DependencyModel;
using NuGet.Configuration;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Protocol;
using NuGet.Resolver;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Lanmeno.Beltaro.Packages.Api.Logging;

namespace Lanmeno.Beltaro.Packages.Api.Client.NuGet
{
    internal class Package : IPackage
    {
        const string RuntimesFolderName = "runtimes";
        /// <summary>
        /// For example "runtimes/win-x64/lib/net6.0/Foo.dll" gives rid "win-x64", tfm "net6.0" and
        /// file "Foo.dll"; package paths use forward slashes.
        /// </summary>
        const string RuntimeAssembliesMatchPattern = $@"{RuntimesFolderName}/(?<rid>[^/]+)/lib/(?<tfm>[^/]+)/(?<file>.+)";
        /// <summary>
        /// Native assets have no framework segment, so "runtimes/linux-x64/native/libfoo.so" gives
        /// only rid "linux-x64" and file "libfoo.so".
        /// </summary>
        const string NativeLibrariesMatchPattern = $@"{RuntimesFolderName}/(?<rid>[^/]+)/native/(?<file>.+)";

        private readonly LocalPackageInfo localPackage;
        private readonly NuGetFramework targetFramework;
        /// <summary>
        /// Dependency resolution picks among these packages and then reads the local paths of the
        /// ones it picks, so a resolved identity missing from this collection adds nothing.
        /// </summary>
        private readonly IReadOnlyCollection<Package> allPackages;
        private readonly Action<string, System.Diagnostics.TraceLevel> loggerCallback;
        private readonly Lazy<PackageDependency[]> dependencies;
        private readonly Lazy<ResolverPackage> resolverPackage;
        private readonly Lazy<string[]> localResolvePaths;
        private readonly Lazy<string[]> dependencyResolvePaths;

        private static readonly Regex runtimeAssembliesMatchRegex = new(RuntimeAssembliesMatchPattern, RegexOptions.Compiled);
        private static readonly Regex nativeLibrariesMatchRegex = new(NativeLibrariesMatchPattern, RegexOptions.Compiled);

        public Package(
            LocalPackageInfo localPackage,
            NuGetFramework targetFramework,
            IReadOnlyCollection<Package> allPackages,
            Action<string, System.Diagnostics.TraceLevel> loggerCallback)
        {
            this.localPackage = localPackage;
            this.targetFramework = targetFramework;
            this.allPackages = allPackages;
            this.loggerCallback = loggerCallback;

            dependencies = new Lazy<PackageDependency[]>(GetDependencies);
            // Reading the resolver package forces the dependency list; both are computed once and
            // reused.
            resolverPackage = new Lazy<ResolverPackage>(() => new ResolverPackage(
                localPackage.Identity.Id,
                localPackage.Identity.Version,
                dependencies.Value,
                true,
                false));
            localResolvePaths = new Lazy<string[]>(GetLocalResolvePaths);
            dependencyResolvePaths = new Lazy<string[]>(GetDependencyResolvingPaths);

            // An empty or missing nuspec title falls back to the package id.
            Title = string.IsNullOrEmpty(localPackage.Nuspec.GetTitle()) ? localPackage.Nuspec.GetId() : localPackage.Nuspec.GetTitle();
            Tags = localPackage.Nuspec.GetTags();
        }

        /// <summary>
        /// The current runtime identifier comes first, then its fallbacks from the runtime graph in
        /// order; the query is deferred and re-evaluated on each enumeration.
        /// </summary>
        private static readonly IEnumerable<string> runtimeIdentifiers =
            new[] { RuntimeInformation.RuntimeIdentifier }
            .Concat(DependencyContext.Default
                .RuntimeGraph.Where(rg => rg.Runtime == RuntimeInformation.RuntimeIdentifier)
                .SelectMany(rg => rg.Fallbacks)
                .Select(fallback => fallback));

        public PackageIdentity Identity => localPackage.Identity;

        public string Title { get; }

        public string Tags { get; }

        public string[] LocalResolvePaths => localResolvePaths.Value;

        public string[] DependencyResolvePaths => dependencyResolvePaths.Value;

        public ResolverPackage ResolverPackage => resolverPackage.Value;

        private string[] GetLocalResolvePaths()
        {
            var resolvePaths = new HashSet<string>();
            var packageDirectory = Path.GetDirectoryName(localPackage.Path)!;

            using (var packageReader = localPackage.GetReader())
            {
                resolvePaths.AddRange(GetRuntimeDirectories(packageReader, packageDirectory));
                resolvePaths.AddRange(GetLibDirectories(packageReader, packageDirectory));
            }

            return resolvePaths.ToArray();
        }

        private IEnumerable<string> GetRuntimeDirectories(PackageReaderBase reader, string packageDirectory)
        {
            // Makes each package-relative path absolute under the package directory, drops files
            // not on disk, and yields each containing directory once.
            IEnumerable<string> GetUniqueDirectories(IEnumerable<string> relativeFilePaths, string @in) =>
                relativeFilePaths
                .Select(fileName => Path.Combine(@in, fileName))
                .Where(File.Exists)
                .Select(fileName => Path.GetDirectoryName(fileName)!)
                .Distinct();

            var runtimeFiles = reader.GetFiles(RuntimesFolderName);

            if (!runtimeFiles.Any()) return Enumerable.Empty<string>();
            // The first identifier with any matching managed or native asset decides the result;
            // later fallbacks are not consulted.
            foreach (var runtimeIdentifier in runtimeIdentifiers)
            {
                var runtimeAssemblies = new Dictionary<string, List<string>>();
                var nativeLibraries = new List<string>();

                foreach (var file in runtimeFiles)
                {
                    var match = runtimeAssembliesMatchRegex.Match(file);

                    if (match.Success)
                    {
                        var rid = match.Groups["rid"].Value;
                        var tfm = match.Groups["tfm"].Value;

                        if (rid == runtimeIdentifier)
                        {
                            if (!runtimeAssemblies.ContainsKey(tfm))
                            {
                                runtimeAssemblies[tfm] = new List<string>();
                            }

                            runtimeAssemblies[tfm].Add(file);
                        }
                    }

                    match = nativeLibrariesMatchRegex.Match(file);
                    if (match.Success && match.Groups["rid"].Value == runtimeIdentifier)
                    {
                        nativeLibraries.Add(file);
                    }
                }

                // Managed assets win over native libraries for the same identifier. If no tfm key
                // is compatible with the target, the result is empty instead of trying the next
                // fallback; for a net6.0 target with keys "netstandard2.0" and "net5.0", the
                // net5.0 files are used.
                if (runtimeAssemblies.Any())
                {
                    var nearestFramework = NuGetFrameworkUtility
                        .GetNearest(runtimeAssemblies.Keys, targetFramework, s => NuGetFramework.Parse(s));

                    return nearestFramework is not null ?
                        GetUniqueDirectories(runtimeAssemblies[nearestFramework], packageDirectory) :
                        Enumerable.Empty<string>();
                }

                if (nativeLibraries.Any())
                {
                    return GetUniqueDirectories(nativeLibraries, packageDirectory);
                }
            }

            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// No compatible lib group, or a group without items, makes the null-conditional chain
        /// yield an empty sequence.
        /// </summary>
        private IEnumerable<string> GetLibDirectories(PackageReaderBase reader, string packageDirectory)
        {
            return NuGetFrameworkUtility
                .GetNearest(reader.GetLibItems(), targetFramework)?
                .Items?
                .Select(fileName => Path.Combine(packageDirectory, fileName))
                .Where(File.Exists)
                .Select(fileName => Path.GetDirectoryName(fileName)!)
                .Distinct()
                ?? Enumerable.Empty<string>();
        }

        private string[] GetDependencyResolvingPaths()
        {
            // Resolves only against the local package set, with no package sources, preferring the
            // lowest version that satisfies each range.
            var resolverContext = new PackageResolverContext(
                DependencyBehavior.Lowest,
                new[] { ResolverPackage.Id },
                Enumerable.Empty<string>(),
                Enumerable.Empty<PackageReference>(),
                new[] { ResolverPackage },
                allPackages.Select(rp => rp.ResolverPackage),
                Enumerable.Empty<PackageSource>(),
                Logger.Create(loggerCallback));

            var resolver = new PackageResolver();
            var resolvedPackages = resolver.Resolve(resolverContext, CancellationToken.None);

            var dependencyResolvePaths = new List<string>();
            foreach (var resolvedIdentity in resolvedPackages)
            {
                // The result includes this package itself, whose paths are already in
                // LocalResolvePaths, so it is skipped; duplicates across packages are removed at
                // the end.
                if (!resolvedIdentity.Equals(Identity))
                {
                    dependencyResolvePaths.AddRange(allPackages.FirstOrDefault(p => p.Identity.Equals(resolvedIdentity))?.LocalResolvePaths ?? Enumerable.Empty<string>());
                }
            }

            return dependencyResolvePaths.Distinct().ToArray();
        }

        /// <summary>
        /// No nuspec dependency group fits the target, or the group has no packages, gives an empty
        /// array.
        /// </summary>
        private PackageDependency[] GetDependencies() =>
            NuGetFrameworkUtility
            .GetNearest(localPackage.Nuspec.GetDependencyGroups(), targetFramework)?
            .Packages?
            .ToArray()
            ?? Array.Empty<PackageDependency>();
    }
}
