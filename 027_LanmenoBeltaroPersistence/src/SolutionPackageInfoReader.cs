/*
 * Loads the solution file as JSON into a Solution model and turns its plugin and dependency
 * entries into NuGet package identities. It then compares the stored solution version with the
 * updater's current version. A matching version returns the result as is, and a newer one is
 * rejected. An older one is handed to the updater together with the application context.
 */
using System;
using System.IO;
using System.Linq;
using NuGet.Packaging.Core;
using NuGet.Versioning;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Persistence.Converters;
using Lanmeno.Beltaro.Persistence.Model;
using Lanmeno.Beltaro.Persistence.SolutionUpdate;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Reads a <see cref="SolutionPackageInfo"/> from the Beltaro solution file.
    /// </summary>
    public sealed class SolutionPackageInfoReader
    {
        private readonly string solutionFilePath;
        private readonly IApplicationContext context;
        private readonly JsonSerializerOptions serializerOptions = new JsonSerializerOptions();

        /// <summary>
        /// Initializes a new instance of the <see cref="SolutionPackageInfoReader"/> class.
        /// </summary>
        /// <param name="solutionFilePath">The solution file path.</param>
        /// <param name="context">The application context.</param>
        public SolutionPackageInfoReader(string solutionFilePath, IApplicationContext context)
        {
            this.solutionFilePath = solutionFilePath;
            this.context = context;
            // Load reads the file with these options, so the package dependency converter must be
            // registered here first.
            this.serializerOptions.Converters.Add(new JsonPackageDependencyConverter());
        }

        /// <summary>
        /// Reads the solution file.
        /// </summary>
        /// <returns>A <see cref="SolutionPackageInfo"/> object.</returns>
        public SolutionPackageInfo Load()
        {
            var solution = ReadSolution();

            // Each Id and Version pair becomes a PackageIdentity, and NuGetVersion.Parse throws on
            // a version string that is not a valid version.
            var solutionPackageInfo = new SolutionPackageInfo(
                solution.Plugins.Select(d => new PackageIdentity(d.Id, NuGetVersion.Parse(d.Version))),
                solution.Dependencies.Select(d => new PackageIdentity(d.Id, NuGetVersion.Parse(d.Version))));

            // Say the current version is 3: a stored 3 returns directly, a stored 4 throws, and a
            // stored 2 goes through UpdateSolutionPackageInfo.
            if (solution.SolutionVersion == SolutionUpdater.Instance.CurrentSolutionVersion)
            {
                return solutionPackageInfo;
            }
            else if (solution.SolutionVersion > SolutionUpdater.Instance.CurrentSolutionVersion)
            {
                throw new Exception("Unsupported solution version. Please update Beltaro.");
            }
            else
            {
                return SolutionUpdater.Instance.UpdateSolutionPackageInfo(solution.SolutionVersion, solutionPackageInfo, context);
            }

            // FileShare.ReadWrite lets other handles keep the file open for writing during the
            // read, and the stream is disposed when this local function returns.
            Solution ReadSolution()
            {
                using FileStream fileStream = File.Open(solutionFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                return JsonSerializer.Deserialize<Solution>(fileStream, serializerOptions);
            }
        }
    }
}
