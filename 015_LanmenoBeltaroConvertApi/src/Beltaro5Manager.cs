/*
 * Loads a Beltaro 5 solution by running an external loader executable as a child process, giving
 * it the solution path, a shared package cache folder and a temporary result path. Each line the
 * loader writes to standard output or error is passed to the logger as it arrives. Once the
 * process exits, the result file is read as JSON into a LoadResult, which either yields the
 * Solution or raises its error text. The result file is deleted after it has been opened.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Beltaro.Convert.Api.Converters;
using Lanmeno.Beltaro.Convert.Api.Helpers;
using Lanmeno.Beltaro.Convert.Api;
using Lanmeno.Beltaro.Convert.Common;
using Lanmeno.Beltaro.Beltaro5.Data;
using Lanmeno.Beltaro.Convert.Api.Logging;

namespace Lanmeno.Beltaro.Convert.Api
{
    public class Beltaro5Manager
    {
        /// <summary>
        /// The loader is expected in a "Beltaro 5" subfolder beside this assembly; a null directory
        /// fails type initialisation.
        /// </summary>
        static readonly string loaderExe = Path.Combine(
            Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? throw new ArgumentNullException(), "Beltaro 5", "Beltaro5.Loader.exe");
        static readonly string packagesFolderPath = Path.Combine(Constants.PackageCacheBaseDirectory, "Beltaro 5 Packages");

        public static async Task<Solution> LoadSolutionAsync(string solutionFilePath, ILogger logger)
        {
            if (!File.Exists(loaderExe))
                throw new FileNotFoundException($"Cannot locate Beltaro 5 loader \"{loaderExe}\".");

            // Corrupt package folders are removed from the cache before the loader is handed that
            // folder.
            PackageFolderHelpers.DeleteCorruptPackageFolders(packagesFolderPath);

            // Only the path is chosen here; the loader is the one that creates the file, and a
            // random name keeps separate runs from sharing it.
            var convertedFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".converted");

            using var loaderHostProcess = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    UseShellExecute = false,
                    FileName = loaderExe,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            // ArgumentList quotes each entry itself, so paths with spaces arrive intact; the three
            // arguments are positional, in the order solution, packages, result.
            loaderHostProcess.StartInfo.ArgumentList.Add(solutionFilePath);
            loaderHostProcess.StartInfo.ArgumentList.Add(packagesFolderPath);
            loaderHostProcess.StartInfo.ArgumentList.Add(convertedFilePath);

            loaderHostProcess.OutputDataReceived += (_, args) =>
            {
                if (!string.IsNullOrEmpty(args.Data))
                {
                    if (args.Data.EndsWith(Constants.Beltaro5LoaderWarningLoggingSuffix))
                    {
                        // For "Missing reference" plus the suffix, the split gives "Missing
                        // reference" and an empty string, and only the first part is logged as a
                        // warning.
                        var value = args.Data.Split(new[] { Constants.Beltaro5LoaderWarningLoggingSuffix }, StringSplitOptions.None);
                        logger.LogWarning(value[0]);
                    }
                    else
                        logger.LogVerbose(args.Data);
                }
            };

            loaderHostProcess.ErrorDataReceived += (_, args) =>
            {
                if (!string.IsNullOrEmpty(args.Data))
                    logger.LogError(args.Data);
            };

            loaderHostProcess.Start();
            // Asynchronous reads can only begin after Start, and draining both pipes keeps the
            // child from stalling on a full buffer while WaitForExit blocks.
            loaderHostProcess.BeginOutputReadLine();
            loaderHostProcess.BeginErrorReadLine();
            // The parameterless WaitForExit also waits for the redirected output to finish, so
            // every loader line is logged before the result file is read.
            loaderHostProcess.WaitForExit();

            return await GetSolutionAsync(convertedFilePath);
        }

        private static async Task<Solution> GetSolutionAsync(string convertedFilePath)
        {
            if (!File.Exists(convertedFilePath))
                throw new FileNotFoundException("Loader result file does not exist.");

            try
            {
                using var convertedFileStream = File.Open(convertedFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var loadResultJsonSerializerOptions = new JsonSerializerOptions();
                loadResultJsonSerializerOptions.Converters.Add(new JsonPropertyDataValueConverter());
                var loadResult = await JsonSerializer.DeserializeAsync<LoadResult>(convertedFileStream, loadResultJsonSerializerOptions);

                if (!loadResult.Success)
                    throw new Exception(loadResult.Error);

                return loadResult.Solution;
            }
            finally
            {
                // Runs whether deserialisation fails or Success is false; a missing file throws
                // earlier and never reaches this point.
                File.Delete(convertedFilePath);
            }
        }
    }
}
