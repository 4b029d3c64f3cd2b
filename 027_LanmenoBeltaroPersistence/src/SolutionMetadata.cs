using System.IO;
using System.Linq;
using System.Text.Json;
using Lanmeno.Beltaro.Persistence.Converters;
using Lanmeno.Beltaro.Persistence.Model;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Exposes information about a BELTARO solution.
    /// </summary>
    public sealed class SolutionMetadata
    {
        private SolutionMetadata(int version, SolutionPackageInfo packageInfo)
        {
            Version = version;
            PackageInfo = packageInfo;
        }

        /// <summary>
        /// Gets the version number of the data schema used by the solution.
        /// </summary>
        public int Version { get; }

        /// <summary>
        /// Gets information about the package dependencies of the solution.
        /// </summary>
        public SolutionPackageInfo PackageInfo { get; }

        /// <summary>
        /// Gets solution information read from a file at a specified path.
        /// </summary>
        /// <param name="solutionFilePath">The path of the solution file.</param>
        /// <returns>Solution information read from the specified file.</returns>
        public static SolutionMetadata Load(string solutionFilePath)
        {
            static Solution ReadSolution(string solutionFilePath)
            {
                static Solution Deserialize(string filePath)
                {
                    // Only the package dependency converter is used here, not the full Serializer
                    // options, so just the version and package lists need to deserialize.
                    using var fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    var options = new JsonSerializerOptions();
                    options.Converters.Add(new Converters.JsonPackageDependencyConverter());
                    // The null-forgiving operator assumes the file is not JSON "null"; a null
                    // result would fail on the next access.
                    return JsonSerializer.Deserialize<Solution>(fileStream, options)!;
                }

                return Deserialize(solutionFilePath);
            }

            static SolutionPackageInfo GetSolutionPackageInfo(Solution solution)
            {
                // NuGetVersion.Parse throws on a malformed version string, so a single bad entry
                // makes the whole Load fail.
                return new SolutionPackageInfo(
                    solution.Plugins.Select(m => new NuGet.Packaging.Core.PackageIdentity(m.Id, NuGet.Versioning.NuGetVersion.Parse(m.Version))),
                    solution.Dependencies.Select(p => new NuGet.Packaging.Core.PackageIdentity(p.Id, NuGet.Versioning.NuGetVersion.Parse(p.Version))));
            }

            var solution = ReadSolution(solutionFilePath);
            var packageInfo = GetSolutionPackageInfo(solution);
            return new SolutionMetadata(solution.SolutionVersion, packageInfo);
        }
    }
}
