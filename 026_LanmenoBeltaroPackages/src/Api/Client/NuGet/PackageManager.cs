using NuGet.Common;
using NuGet.Frameworks;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Packaging.Signing;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using NuGet.Resolver;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.Packages.Api.Logging;
using Lanmeno.Beltaro.Packages.Api.Server;

namespace Lanmeno.Beltaro.Packages.Api.Client.NuGet
{
    /// <summary>
    /// Restores packages and their dependencies from the Beltaro package sources into a packages
    /// folder laid out as NuGet's global packages folder ({id}/{version}/), and wraps every package
    /// found in that folder.
    /// </summary>
    internal class PackageManager
    {
        private readonly string packagesPath;
        private readonly NuGetRepositories repositories;
        private readonly NuGetFramework targetFramework;
        private readonly Action<string, TraceLevel> loggerCallback;
        private readonly VersionFolderPathResolver packagesPathResolver;
        /// <summary>
        /// The same list is handed to every package, so each one resolves its dependencies against
        /// all packages in the folder.
        /// </summary>
        private readonly List<Package> packages = new List<Package>();

        public PackageManager(string packagesPath, NuGetRepositories repositories, NuGetFramework targetFramework, Action<string, TraceLevel> loggerCallback)
        {
            this.packagesPath = packagesPath;
            this.repositories = repositories;
            this.targetFramework = targetFramework;
            this.loggerCallback = loggerCallback;
            packagesPathResolver = new VersionFolderPathResolver(packagesPath);
        }

        /// <summary>
        /// The folder is read again on each access, because several package managers share it and
        /// only one of them may have restored a package (plugin dependencies are restored with
        /// their plugin).
        /// </summary>
        public IReadOnlyCollection<Package> Packages
        {
            get
            {
                var knownIdentities = packages.Select(p => p.Identity).ToHashSet();
                packages.AddRange(LocalFolderUtility.GetPackagesV3(packagesPath, Logger.Create(loggerCallback))
                    .Where(p => !knownIdentities.Contains(p.Identity))
                    .Select(p => new Package(p, targetFramework, packages, loggerCallback))
                    .ToArray());
                return packages;
            }
        }

        /// <summary>
        /// Restores the packages at their exact versions, with the lowest versions of their
        /// dependencies that satisfy every dependent. Errors, and warnings unless allowed, fail the
        /// restore with an <see cref="AggregateException"/> of all of them.
        /// </summary>
        public async Task<PackageRestoreResult> RestoreAsync(IEnumerable<PackageIdentity> packages, IProgress<string> progress, CancellationToken cancellationToken, bool allowWarnings = false)
        {
            var packagesToRestore = packages.ToArray();
            var logger = new RestoreLogger(loggerCallback);

            if (packagesToRestore.Any())
            {
                progress?.Report(packagesToRestore.Length == 1 ? $"Restoring package {packagesToRestore[0].Id}." : $"Restoring {packagesToRestore.Length} packages.");

                using var cacheContext = new SourceCacheContext();
                var remoteRepositories = repositories.GetPackageSources().Select(s => new SourceRepository(s, NugetSettings.ResourceProviders));
                // The packages folder is tried on its own first, so packages already restored need
                // no feed. The feeds are only asked when something is missing or only approximately
                // matched there.
                var localRepositories = Directory.Exists(packagesPath)
                    ? new[] { new SourceRepository(new global::NuGet.Configuration.PackageSource(packagesPath), NugetSettings.ResourceProviders) }
                    : Array.Empty<SourceRepository>();
                var localLogger = new RestoreLogger(null);

                var resolvedPackages = await ResolveAsync(packagesToRestore, localRepositories, cacheContext, localLogger, cancellationToken);
                if (resolvedPackages == null || localLogger.Messages.Any())
                    resolvedPackages = await ResolveAsync(packagesToRestore, localRepositories.Concat(remoteRepositories).ToArray(), cacheContext, logger, cancellationToken);

                foreach (var package in resolvedPackages ?? Enumerable.Empty<SourcePackageDependencyInfo>())
                {
                    if (localRepositories.Contains(package.Source))
                        continue;

                    progress?.Report($"Installing package {package.Id} {package.Version}.");
                    await InstallAsync(package, cacheContext, logger, cancellationToken);
                }
            }

            var failures = logger.Messages.Where(m => m.Level == LogLevel.Error || !allowWarnings).ToArray();
            if (failures.Any())
            {
                progress?.Report("Restore completed with errors.");
                throw new AggregateException(failures.Select(m => new Exception(m.FormatWithCode())).ToArray());
            }

            progress?.Report("Restore completed successfully.");
            return new PackageRestoreResult(logger.Messages.Select(m => m.FormatWithCode()).ToArray());
        }

        /// <summary>
        /// Gathers the packages and every available version of their dependencies from the
        /// repositories and resolves one version of each. Returns null, having logged why, when a
        /// package is missing or no set of versions satisfies all dependencies.
        /// </summary>
        private async Task<SourcePackageDependencyInfo[]> ResolveAsync(PackageIdentity[] packages, SourceRepository[] sourceRepositories, SourceCacheContext cacheContext, ILogger logger, CancellationToken cancellationToken)
        {
            var dependencyInfoResources = new List<DependencyInfoResource>();
            foreach (var sourceRepository in sourceRepositories)
                dependencyInfoResources.Add(await sourceRepository.GetResourceAsync<DependencyInfoResource>(cancellationToken));

            // The first repository holding a version wins, so the packages folder is preferred.
            var availablePackages = new HashSet<SourcePackageDependencyInfo>(PackageIdentityComparer.Default);
            var gatheredIds = new HashSet<string>(packages.Select(p => p.Id), StringComparer.OrdinalIgnoreCase);
            var idsToGather = new Queue<string>();

            foreach (var package in packages)
            {
                SourcePackageDependencyInfo packageInfo = null;
                foreach (var dependencyInfoResource in dependencyInfoResources)
                {
                    packageInfo = await dependencyInfoResource.ResolvePackage(package, targetFramework, cacheContext, logger, cancellationToken);
                    if (packageInfo != null)
                        break;
                }

                if (packageInfo == null)
                {
                    logger.Log(new LogMessage(LogLevel.Error, $"Unable to find package {package.Id} {package.Version}.", NuGetLogCode.NU1101));
                    return null;
                }

                availablePackages.Add(packageInfo);
                packageInfo.Dependencies.Select(d => d.Id).ToList().ForEach(idsToGather.Enqueue);
            }

            while (idsToGather.TryDequeue(out var id))
            {
                if (!gatheredIds.Add(id))
                    continue;

                foreach (var dependencyInfoResource in dependencyInfoResources)
                {
                    foreach (var packageInfo in await dependencyInfoResource.ResolvePackages(id, targetFramework, cacheContext, logger, cancellationToken))
                    {
                        if (availablePackages.Add(packageInfo))
                            packageInfo.Dependencies.Select(d => d.Id).ToList().ForEach(idsToGather.Enqueue);
                    }
                }
            }

            SourcePackageDependencyInfo[] resolvedPackages;
            try
            {
                var resolverContext = new PackageResolverContext(
                    DependencyBehavior.Lowest,
                    packages.Select(p => p.Id),
                    Enumerable.Empty<string>(),
                    Enumerable.Empty<PackageReference>(),
                    packages,
                    availablePackages,
                    sourceRepositories.Select(r => r.PackageSource),
                    logger);

                resolvedPackages = new PackageResolver().Resolve(resolverContext, cancellationToken)
                    .Select(identity => availablePackages.First(p => PackageIdentityComparer.Default.Equals(p, identity)))
                    .ToArray();
            }
            catch (NuGetResolverException e)
            {
                logger.Log(new LogMessage(LogLevel.Error, e.Message, NuGetLogCode.NU1107));
                return null;
            }

            // As NuGet's restore does, a dependency resolved above its lower bound because that
            // version does not exist is reported as an approximate match.
            foreach (var package in resolvedPackages)
            {
                foreach (var dependency in package.Dependencies.Where(d => d.VersionRange.HasLowerBound && d.VersionRange.IsMinInclusive))
                {
                    var resolvedDependency = resolvedPackages.First(p => p.Id.Equals(dependency.Id, StringComparison.OrdinalIgnoreCase));
                    if (resolvedDependency.Version != dependency.VersionRange.MinVersion
                        && !availablePackages.Any(p => p.Id.Equals(dependency.Id, StringComparison.OrdinalIgnoreCase) && p.Version == dependency.VersionRange.MinVersion))
                        logger.Log(new LogMessage(LogLevel.Warning, $"{package.Id} {package.Version} depends on {dependency.Id} {dependency.VersionRange.PrettyPrint()} but {dependency.Id} {dependency.VersionRange.MinVersion} was not found. An approximate best match of {resolvedDependency.Id} {resolvedDependency.Version} was resolved.", NuGetLogCode.NU1603));
                }
            }

            return resolvedPackages;
        }

        /// <summary>
        /// Downloads the package from its repository and extracts it into the packages folder, as
        /// NuGet's restore lays it out. A package already there is left as it is.
        /// </summary>
        private async Task InstallAsync(SourcePackageDependencyInfo package, SourceCacheContext cacheContext, ILogger logger, CancellationToken cancellationToken)
        {
            var findPackageByIdResource = await package.Source.GetResourceAsync<FindPackageByIdResource>(cancellationToken);
            using var packageDownloader = await findPackageByIdResource.GetPackageDownloaderAsync(package, cacheContext, logger, cancellationToken);

            if (packageDownloader == null)
            {
                logger.Log(new LogMessage(LogLevel.Error, $"Unable to download package {package}.", NuGetLogCode.NU1101));
                return;
            }

            var extractionContext = new PackageExtractionContext(
                PackageSaveMode.Defaultv3,
                XmlDocFileSaveMode.None,
                ClientPolicyContext.GetClientPolicy(NugetSettings.DefaultSettings, logger),
                logger);

            await PackageExtractor.InstallFromSourceAsync(package, packageDownloader, packagesPathResolver, extractionContext, cancellationToken);
        }

        /// <summary>
        /// Passes everything on to the logger callback and keeps the warnings and errors, which
        /// decide the outcome of the restore.
        /// </summary>
        private class RestoreLogger : LoggerBase
        {
            private readonly ILogger logger;

            public RestoreLogger(Action<string, TraceLevel> loggerCallback)
            {
                logger = Logger.Create(loggerCallback);
            }

            public List<ILogMessage> Messages { get; } = new List<ILogMessage>();

            public override void Log(ILogMessage message)
            {
                if (message.Level >= LogLevel.Warning)
                {
                    lock (Messages)
                        Messages.Add(message);
                }

                logger.Log(message);
            }

            public override Task LogAsync(ILogMessage message)
            {
                Log(message);
                return Task.CompletedTask;
            }
        }
    }
}
