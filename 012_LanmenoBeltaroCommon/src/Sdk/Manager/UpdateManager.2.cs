/*
 * Checks a NuGet v3 feed for a newer installer package for the application and prepares it for
 * launch. CheckForUpdatesAsync finds the highest version on the feed at
 * context.Settings.ApplicationUpdateRepository and reuses it from the local Updates folder or
 * downloads it there. It then compares that version with the running application version and
 * returns null when the package is not newer. Otherwise it returns the path of the installer .exe
 * from the package and the upper version bound of the package's Plugin.Common dependency.
 * LaunchInstall validates an installer path and starts it as a separate process.
 */
namespace Lanmeno.Beltaro.Common.SDK.Manager
{
	using NuGet.Common;
	using NuGet.Configuration;
	using NuGet.Frameworks;
	using NuGet.Packaging;
	using NuGet.Packaging.Core;
	using NuGet.Protocol;
	using NuGet.Protocol.Core.Types;
	using NuGet.Versioning;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Lanmeno.Beltaro.Common.SDK.Interfaces;
	using Lanmeno.Beltaro.Installation;

	public static class UpdateManager
	{
		[Serializable]
		private class ApplicationUpdateInfo : IApplicationUpdateInfo
		{
			public string InstallFile { get; set; }
			public NuGetVersion Version { get; set; }
			public NuGetVersion PluginVersion { get; set; }
		}

		private const string PluginCommonPackageID = "Lanmeno.Beltaro.Plugin.Common";

		public static async Task<IApplicationUpdateInfo> CheckForUpdatesAsync(IApplicationContext context, CancellationToken cancellationToken)
		{
			// The result is null when no newer version exists. The method throws when the feed has
			// no versions of the package or the download fails.
			return GetUpdateInfo(await DownloadLatestInstallPackageAsync(context, cancellationToken), context);
		}

		public static Process LaunchInstall(string installFile, string logPath = "", bool quiet = false)
		{
			ValidateInstallFile(installFile);

			if (!string.IsNullOrEmpty(logPath) && !System.IO.Directory.Exists(logPath))
			{
				throw new System.IO.DirectoryNotFoundException("Log path [" + logPath + "] does not exist.");
			}

			// For quiet = true and logPath C:\logs, the arguments become /quiet /log
			// "C:\logs\log.txt". An empty logPath fails Directory.Exists, so no /log argument is
			// added.
			var arguments = string.Empty;

			if (quiet)
			{
				arguments += "/quiet ";
			}

			if (System.IO.Directory.Exists(logPath))
			{
				arguments += $"/log \"{System.IO.Path.Combine(logPath, "log.txt")}\"";
			}

			return Process.Start(new ProcessStartInfo()
			{
				FileName = installFile,
				Arguments = arguments
			});
		}

		private static async Task<LocalPackageInfo> DownloadLatestInstallPackageAsync(IApplicationContext context, CancellationToken cancellationToken)
		{
			var providers = new List<Lazy<INuGetResourceProvider>>();

			providers.AddRange(Repository.Provider.GetCoreV3());

			var sourceRepository = new SourceRepository(new PackageSource(context.Settings.ApplicationUpdateRepository), providers);
			IEnumerable<NuGetVersion> versions;
			LocalPackageInfo localPackage;

			using (var cache = new SourceCacheContext())
			{
				var findResource = await sourceRepository.GetResourceAsync<FindPackageByIdResource>(cancellationToken);

				versions = await findResource.GetAllVersionsAsync(context.Info.InstallationNuGetPackageId, cache, NullLogger.Instance, cancellationToken);

				if (!versions.Any())
				{
					throw new Exception($"Cannot locate package id {context.Info.InstallationNuGetPackageId} in repository {context.Settings.ApplicationUpdateRepository}.");
				}

				// Versions are compared by NuGet semantic-version ordering, and the maximum is
				// selected from every version the feed returns.
				var newestVersion = versions.Max();
				var newestPackageIdentity = new PackageIdentity(context.Info.InstallationNuGetPackageId, newestVersion);

				// The local Updates folder is checked first, so a package that was downloaded
				// before is reused without network access.
				localPackage = LocalFolderUtility.GetPackagesV3(GetLocalRepositoryPath(context), NullLogger.Instance).FirstOrDefault(lpi => lpi.Identity.Equals(newestPackageIdentity));

				if (localPackage == null)
				{
					using (var downloader = await findResource.GetPackageDownloaderAsync(newestPackageIdentity, cache, NullLogger.Instance, cancellationToken))
					{
						// Machine-wide NuGet settings supply the client policy that package
						// extraction applies to signed packages.
						var settings = Settings.LoadMachineWideSettings(NuGetEnvironment.GetFolderPath(NuGetFolderPath.MachineWideConfigDirectory), Array.Empty<string>());
						var result = await PackageExtractor.InstallFromSourceAsync(
								newestPackageIdentity,
								downloader,
								new VersionFolderPathResolver(GetLocalRepositoryPath(context)),
								new PackageExtractionContext(
									PackageSaveMode.Defaultv3,
									XmlDocFileSaveMode.Skip,
									NuGet.Packaging.Signing.ClientPolicyContext.GetClientPolicy(settings, NullLogger.Instance),
									NullLogger.Instance),
								cancellationToken);

						if (!result)
						{
							throw new Exception(string.Format("Cannot download package {0}.", newestPackageIdentity));
						}
					}

					// The local folder is scanned again after extraction to obtain the
					// LocalPackageInfo for the newly installed package.
					localPackage = LocalFolderUtility.GetPackagesV3(GetLocalRepositoryPath(context), NullLogger.Instance).FirstOrDefault(lpi => lpi.Identity.Equals(newestPackageIdentity));
				}
			}

			return localPackage;
		}

		private static bool UpdateIsAvailable(LocalPackageInfo localPackageInfo, IApplicationContext context)
		{
			// An update is reported only when the package version is strictly greater than the
			// running application version.
			return new NuGetVersion(context.Info.ApplicationVersion) < localPackageInfo?.Identity?.Version;
		}

		private static IApplicationUpdateInfo GetUpdateInfo(LocalPackageInfo localPackageInfo, IApplicationContext context)
		{
			if (!UpdateIsAvailable(localPackageInfo, context))
			{
				return null;
			}

			return new ApplicationUpdateInfo()
			{
				InstallFile = GetInstallFile(localPackageInfo),
				PluginVersion = GetPluginDependencyVersion(localPackageInfo, context),
				Version = localPackageInfo.Identity.Version
			};
		}

		private static NuGetVersion GetPluginDependencyVersion(LocalPackageInfo localPackageInfo, IApplicationContext context)
		{
			var metadata = new LocalPackageSearchMetadata(localPackageInfo);
			var targetFramework = NuGetFramework.ParseFrameworkName(context.Info.FrameworkVersion.ToString(), new DefaultFrameworkNameProvider());
			// The dependency group whose target framework is nearest to the application's
			// framework is used.
			var dependencies = NuGetFrameworkUtility.GetNearest(metadata.DependencySets, targetFramework);
			var dependency = dependencies?.Packages?.FirstOrDefault(d => d.Id.Equals(PluginCommonPackageID, StringComparison.InvariantCultureIgnoreCase));

			// Only the upper bound of the range is returned: a range of [1.0, 2.0] gives 2.0,
			// while a range with no upper bound such as 1.0 gives null.
			return dependency?.VersionRange?.MaxVersion;
		}

		private static string GetInstallFile(LocalPackageInfo localPackageInfo)
		{
			// The package folder is searched recursively, and the first .exe found is used; the
			// result is null when the package contains none.
			return new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(localPackageInfo.Path)).GetFiles("*.exe", System.IO.SearchOption.AllDirectories).FirstOrDefault()?.FullName;
		}

		private static string GetLocalRepositoryPath(IApplicationContext context)
		{
			// Packages are kept in an Updates subfolder of the user data path, which is created on
			// first use.
			string localRepositoryPath = System.IO.Path.Combine(context.Data.UserDataPath, "Updates");

			if (!System.IO.Directory.Exists(localRepositoryPath))
			{
				System.IO.Directory.CreateDirectory(localRepositoryPath);
			}

			return localRepositoryPath;
		}

		private static void ValidateInstallFile(string installFile)
		{
			// A null path is treated as blank, and surrounding whitespace is removed before the
			// checks.
			installFile = (installFile ?? string.Empty).Trim();

			if (string.IsNullOrEmpty(installFile))
			{
				throw new Exception("InstallFile cannot be blank.");
			}
			else if (!System.IO.File.Exists(installFile))
			{
				throw new System.IO.FileNotFoundException("File [" + installFile + "] does not exist.");
			}
			else if (!System.IO.Path.GetExtension(installFile).Equals(".exe", StringComparison.InvariantCultureIgnoreCase))
			{
				throw new Exception("File [" + installFile + "] is not a valid installer file.");
			}
		}
	}
}
