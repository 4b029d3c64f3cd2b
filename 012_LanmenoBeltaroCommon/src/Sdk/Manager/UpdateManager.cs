/*
 * Finds the newest installer package for the application on a NuGet v3 feed, keeps an extracted
 * copy under the user data folder, and starts its executable. CheckForUpdatesAsync searches the
 * feed first. It reuses the package if that exact id and version is already extracted under
 * Updates; otherwise it downloads and extracts it there. It then compares the package version with
 * the running application's and reports the package's first .exe. LaunchInstall runs whatever
 * installer path it is given, with optional quiet and logging switches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NuGet.Common;
using NuGet.Configuration;
using NuGet.Packaging;
using NuGet.Packaging.Core;
using NuGet.Packaging.Signing;
using NuGet.Protocol;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using Lanmeno.Beltaro.Common.Sdk.Interfaces;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.Beltaro.Common.Sdk.Manager
{
    /// <summary>
    /// Provides methods for checking and downloading application updates.
    /// </summary>
    public static class UpdateManager
    {
        /// <summary>
        /// Checks for application updates by performing a feed lookup of the appropriate NuGet package.
        /// If an update is available, it is downloaded.
        /// </summary>
        /// <param name="context">Application context.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The application update information, if an update is available; otherwise <see langword="null" />.</returns>
        public static async Task<IApplicationUpdateInfo> CheckForUpdatesAsync(IApplicationContext context, CancellationToken cancellationToken)
        {
            // The package is fetched before the versions are compared, so a check that finds no
            // newer version still leaves the newest package extracted locally; null is returned
            // when the feed version is not greater.
            return GetUpdateInfo(await DownloadLatestInstallPackageAsync(context, cancellationToken), context);
        }

        /// <summary>
        /// Launches the specified install file.
        /// </summary>
        /// <param name="installFile">The install file to launch.</param>
        /// <param name="logPath">The path to write the installation logs to. Must be an existing directory, otherwise the logs will not be written.</param>
        /// <param name="quiet">Indicates whether the install process should run without any graphic user interface elements.</param>
        /// <returns>The process created to run the installer.</returns>
        public static Process LaunchInstall(string installFile, string logPath = "", bool quiet = false)
        {
            ValidateInstallFile(installFile);
            // An empty logPath is allowed and just turns off logging, but a non-empty one must
            // already exist.
            if ((!string.IsNullOrEmpty(logPath)) && (!Directory.Exists(logPath)))
            {
                throw new DirectoryNotFoundException($"Log path [{logPath}] does not exist.");
            }

            var arguments = string.Empty;
            if (quiet)
            {
                arguments += "/quiet ";
            }
            // Directory.Exists is false for an empty path, so /log is added only for an existing
            // folder; for example, quiet with an existing logPath yields /quiet followed by /log
            // and the quoted path of log.txt inside that folder.
            if (Directory.Exists(logPath))
            {
                arguments += $"/log \"{Path.Combine(logPath, "log.txt")}\"";
            }

            return Process.Start(new ProcessStartInfo { FileName = installFile, Arguments = arguments });
        }

        private static async Task<LocalPackageInfo> DownloadLatestInstallPackageAsync(IApplicationContext context, CancellationToken cancellationToken)
        {
            var providers = new List<Lazy<INuGetResourceProvider>>();
            // Only the NuGet v3 protocol providers are registered, so the feed at BeltaroNuGetUri
            // must expose a v3 service index.
            providers.AddRange(Repository.Provider.GetCoreV3());

            var packageSource = new PackageSource(context.Settings.BeltaroNuGetUri);
            var sourceRepository = new SourceRepository(packageSource, providers);

            var searchResource = await sourceRepository.GetResourceAsync<PackageSearchResource>(cancellationToken);
            // Only the top-ranked hit is requested, and prerelease versions are included when the
            // settings allow them.
            var searchResults = await searchResource.SearchAsync(
                context.Info.InstallationPackageId,
                new SearchFilter(context.Settings.AllowPrereleasePackages),
                skip: 0,
                take: 1,
                log: NullLogger.Instance,
                cancellationToken: cancellationToken);
            // Search is not an exact id lookup, so the single hit is kept only if its id matches
            // ignoring case; otherwise the list becomes empty and the exception below is thrown.
            searchResults = searchResults.Where(r => string.Equals(r.Identity.Id, context.Info.InstallationPackageId, StringComparison.OrdinalIgnoreCase)).ToList();

            if (!searchResults.Any())
            {
                throw new Exception($"Cannot locate package id {context.Info.InstallationPackageId} in feed {context.Settings.BeltaroNuGetUri}.");
            }

            // The search result's identity carries the version that is later compared with the
            // application version and used to find or download the package.
            var newestPackageIdentity = searchResults.First().Identity;

            // A package already extracted in the id/version layout under Updates is reused only
            // when both id and version match, so repeated checks do not download it again.
            var newestLocalPackageInfo = LocalFolderUtility.GetPackagesV3(GetLocalRepositoryPath(context), NullLogger.Instance).FirstOrDefault(lpi => lpi.Identity.Equals(newestPackageIdentity));
            if (newestLocalPackageInfo is null)
            {
                var packageByIdResource = await sourceRepository.GetResourceAsync<FindPackageByIdResource>(cancellationToken);

                using (var sourceCacheContext = new SourceCacheContext())
                using (var downloader = await packageByIdResource.GetPackageDownloaderAsync(newestPackageIdentity, sourceCacheContext, NullLogger.Instance, cancellationToken))
                {
                    // Machine-wide NuGet settings supply the client policy applied to package
                    // signatures during extraction.
                    var settings = Settings.LoadMachineWideSettings(NuGetEnvironment.GetFolderPath(NuGetFolderPath.MachineWideSettingsBaseDirectory));

                    // Extracts the package into Updates in the default v3 layout, skipping XML
                    // docs; a false result is treated as a failed download.
                    if (!await PackageExtractor.InstallFromSourceAsync(newestPackageIdentity, downloader, new VersionFolderPathResolver(GetLocalRepositoryPath(context)), new PackageExtractionContext(PackageSaveMode.Defaultv3, XmlDocFileSaveMode.Skip, ClientPolicyContext.GetClientPolicy(settings, NullLogger.Instance), NullLogger.Instance), cancellationToken))
                    {
                        throw new Exception($"Cannot download package {newestPackageIdentity}.");
                    }
                }

                // Rescans the folder to get the LocalPackageInfo, including the .nupkg path, of
                // the package just extracted.
                newestLocalPackageInfo = LocalFolderUtility.GetPackagesV3(GetLocalRepositoryPath(context), NullLogger.Instance).FirstOrDefault(lpi => lpi.Identity.Equals(newestPackageIdentity));
            }

            return newestLocalPackageInfo;
        }

        private static bool UpdateIsAvailable(LocalPackageInfo localPackageInfo, IApplicationContext context)
        {
            // Parses the running application's version string; for example, 1.2.0 against a
            // package at 1.3.0 counts as an update, while equal versions do not.
            return new NuGetVersion(context.Info.ApplicationVersion) < localPackageInfo?.Identity?.Version;
        }

        private static IApplicationUpdateInfo GetUpdateInfo(LocalPackageInfo localPackageInfo, IApplicationContext context)
        {
            if (!UpdateIsAvailable(localPackageInfo, context))
            {
                return null;
            }

            return new ApplicationUpdateInfo
            {
                InstallFile = GetInstallFile(localPackageInfo),
                Version = localPackageInfo.Identity.Version,
            };
        }

        private static string GetInstallFile(LocalPackageInfo localPackageInfo)
        {
            // The package Path points at the .nupkg inside its version folder, so the whole folder
            // is searched recursively; with no .exe present InstallFile is null, and LaunchInstall
            // would reject it as blank.
            return new DirectoryInfo(Path.GetDirectoryName(localPackageInfo.Path)).GetFiles("*.exe", SearchOption.AllDirectories).FirstOrDefault()?.FullName;
        }

        private static string GetLocalRepositoryPath(IApplicationContext context)
        {
            // The folder is created on demand so that both the local scan and the extraction have
            // an existing root.
            var path = Path.Combine(context.Data.UserDataPath, "Updates");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        private static void ValidateInstallFile(string installFile)
        {
            // Checks run in order: blank after trimming, then existence, then an .exe extension
            // compared ignoring case, so SETUP.EXE passes.
            installFile = (installFile ?? string.Empty).Trim();
            if (string.IsNullOrEmpty(installFile))
            {
                throw new Exception("InstallFile cannot be blank.");
            }
            if (!File.Exists(installFile))
            {
                throw new FileNotFoundException($"File [{installFile}] does not exist.");
            }
            if (!Path.GetExtension(installFile).Equals(".exe", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception($"File [{installFile}] is not a valid installer file.");
            }
        }

        [Serializable]
        private class ApplicationUpdateInfo : IApplicationUpdateInfo
        {
            public string InstallFile { get; set; }
            public NuGetVersion Version { get; set; }
        }
    }
}
