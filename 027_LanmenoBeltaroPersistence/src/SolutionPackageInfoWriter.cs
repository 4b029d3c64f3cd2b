/*
 * Rewrites the plugin and dependency lists of a solution JSON file while keeping its other fields.
 * Save reads the whole file into a Solution model, replaces both arrays with id/version pairs
 * built from the given SolutionPackageInfo, and writes the result back over the same path.
 */
using System.Text.Json;
using Lanmeno.Beltaro.Persistence.Converters;
using Lanmeno.Beltaro.Persistence.Model;
using Lanmeno.Beltaro.Persistence.SolutionUpdate;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Writes new <see cref="SolutionPackageInfo"/> to the solution.
    /// </summary>
    public sealed class SolutionPackageInfoWriter
    {
        private readonly string solutionFilePath;
        /// <summary>
        /// Reading and writing share these options, so both use the same dependency converter.
        /// </summary>
        private readonly JsonSerializerOptions serializerOptions = new JsonSerializerOptions();

        public SolutionPackageInfoWriter(string solutionFilePath)
        {
            serializerOptions.Converters.Add(new JsonPackageDependencyConverter());
            this.solutionFilePath = solutionFilePath;
        }

        /// <summary>
        /// Saves the <see cref="SolutionPackageInfo" /> to the solution.
        /// </summary>
        /// <param name="solutionPackageInfo">The <see cref="SolutionPackageInfo"/>.</param>
        public void Save(SolutionPackageInfo solutionPackageInfo)
        {
            var solution = ReadSolution();
            solution.Plugins = solutionPackageInfo.Plugins.Select(p => new PackageDependency(p.Id, p.Version.ToString())).ToArray();
            solution.Dependencies = solutionPackageInfo.Dependencies.Select(p => new PackageDependency(p.Id, p.Version.ToString())).ToArray();
            WriteSolution(solution);
        }

        private Solution ReadSolution()
        {
            // FileShare.ReadWrite lets the file open while other handles have it open for writing.
            using var stream = File.Open(solutionFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return JsonSerializer.Deserialize<Solution>(stream, serializerOptions)!;
        }

        /// <summary>
        /// Replaces the whole file with the serialized model.
        /// </summary>
        private void WriteSolution(Solution solution) =>
            File.WriteAllText(solutionFilePath, JsonSerializer.Serialize(solution, serializerOptions));
    }
}
