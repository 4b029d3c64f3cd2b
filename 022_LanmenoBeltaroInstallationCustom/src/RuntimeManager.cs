using System;
using System.IO;
using System.Net;
using Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Helpers;
using Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Log;

namespace Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller
{
    /// <summary>
    /// Detects, downloads and installs the required .NET runtimes.
    /// </summary>
    public static class RuntimeManager
    {
        /// <summary>
        /// Name and Version go to NetCoreCheck. Name also names the installer file and its log.
        /// </summary>
        private class RuntimeInfo
        {
            public string Name { get; set; }

            public string Version { get; set; }

            public string Url { get; set; }
        }

        /// <summary>
        /// The NetCoreCheck executable file name.
        /// </summary>
        private const string NetCoreCheckExecutableName = "NetCoreCheck.exe";

        /// <summary>
        /// Runtimes are handled in array order. The first failure skips the runtimes after it.
        /// </summary>
        private static readonly RuntimeInfo[] Runtimes = new[]
        {
            new RuntimeInfo()
            {
                Name = "Microsoft.WindowsDesktop.App",
                Version = "8.0.1",
                Url = "https://download.visualstudio.microsoft.com/download/pr/f18288f6-1732-415b-b577-7fb46510479a/a98239f751a7aed31bc4aa12f348a9bf/windowsdesktop-runtime-8.0.1-win-x64.exe"
            },
            new RuntimeInfo()
            {
                Name = "Microsoft.AspNetCore.App",
                Version = "8.0.1",
                Url = "https://download.visualstudio.microsoft.com/download/pr/4b805b84-302c-42e3-b57e-665d0bb7b1f0/3a0965017f98303c7fe1ab1291728e07/aspnetcore-runtime-8.0.1-win-x64.exe"
            }
        };

        public static bool ManageRuntimes(ILogger logger)
        {
            logger.Log("Starting .NET Runtime Manager");
            string dataPath;
            do
            {
                // A random suffix is retried until neither a directory nor a file has that path,
                // so an existing path is never reused and later deleted.
                dataPath = Path.Combine(Path.GetTempPath(), $"ManageRuntimes{Path.GetRandomFileName()}");
            }
            while (Directory.Exists(dataPath) || File.Exists(dataPath));
            // Any exception from any runtime ends the run. It is logged and false is returned.
            try
            {
                // Create the temp directory if it doesn't exist.
                Directory.CreateDirectory(dataPath);

                // Manages runtimes.
                foreach (var runtime in Runtimes)
                {
                    ManageRuntime(logger, dataPath, runtime);
                }
                return true;
            }
            catch (Exception exception)
            {
                LogHelpers.LogExceptionDetails(logger, exception);
                return false;
            }
            finally
            {
                // This runs on success and on failure. It removes the checker, the installers and
                // their logs.
                DirectoryHelpers.Delete(dataPath);
            }
        }

        /// <summary>
        /// Manages a .NET runtime.
        /// </summary>
        /// <param name="logger">An ILogger object.</param>
        /// <param name="dataPath">The data path.</param>
        /// <param name="runtime">The runtime info.</param>
        private static void ManageRuntime(ILogger logger, string dataPath, RuntimeInfo runtime)
        {
            // Detect the runtime requirements.
            if (DetectRuntime(logger, dataPath, runtime))
                return;

            // Download the .NET runtime.
            var installerFilePath = DownloadRuntime(logger, dataPath, runtime);

            // Install the .NET runtime.
            InstallRuntime(logger, installerFilePath, dataPath, runtime);
        }

        /// <summary>
        /// Detects whether a .NET runtime is required.
        /// </summary>
        /// <param name="logger">An ILogger object.</param>
        /// <param name="dataPath">The data path.</param>
        /// <param name="runtime">The runtime info.</param>
        /// <returns><c>true</c> if the .NET runtime is not required, <c>false</c> otherwise.</returns>
        private static bool DetectRuntime(ILogger logger, string dataPath, RuntimeInfo runtime)
        {
            // The checker is shared by all runtimes in this temp directory.
            var netCoreCheckDestinationFilePath = Path.Combine(dataPath, NetCoreCheckExecutableName);

            // Extracts embedded NetCoreCheck.exe if it doesn't exist.
            ExtractResource(logger, netCoreCheckDestinationFilePath);

            // Check .NET Runtime requirement with NetCoreCheck.exe
            var netCoreCheckLogFilePath = Path.Combine(dataPath, "RuntimeLog.txt");
            // LatestMajor lets a newer installed major version satisfy the check, so 9.x counts
            // for 8.0.1. The log path is quoted because the temp path may contain spaces.
            var netCoreCheckArguments =
                $"--runtimename {runtime.Name} --runtimeversion {runtime.Version} --rollforwardpolicy LatestMajor --logFile \"{netCoreCheckLogFilePath}\"";
            var processResult =
                ProcessHelpers.Execute(logger, netCoreCheckDestinationFilePath, netCoreCheckArguments);
            // Only exit code 0 counts as satisfied. Any other code leads to a download and
            // install.
            if (processResult.ExitCode == 0)
            {
                logger.Log($"{runtime.Name} version {runtime.Version} requirement satisfied.");
                return true;
            }
            logger.Log($"{runtime.Name} version {runtime.Version} requirement not satisfied.");

            if (!string.IsNullOrEmpty(processResult.Error))
                logger.Log($"{NetCoreCheckExecutableName} output: {processResult.Error}");

            // Each runtime check reuses the same log path.
            if (File.Exists(netCoreCheckLogFilePath))
                logger.Log($"{NetCoreCheckExecutableName} log: {File.ReadAllText(netCoreCheckLogFilePath)}");

            return false;
        }

        private static void ExtractResource(ILogger logger, string netCoreCheckFilePath)
        {
            // Extraction happens only once, because later runtimes find the file already there.
            if (!File.Exists(netCoreCheckFilePath))
            {
                const string resourceName = "Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Resources." +
                                            NetCoreCheckExecutableName;
                logger.Log($"Extracting resource \"{resourceName}\" to \"{netCoreCheckFilePath}\".");
                ResourceHelpers.ExtractResource(resourceName, netCoreCheckFilePath);
                // Files written on Unix are not executable by default, so the owner execute bit is
                // added before Process can start the file.
                if (!OperatingSystem.IsWindows())
                    File.SetUnixFileMode(netCoreCheckFilePath, File.GetUnixFileMode(netCoreCheckFilePath) | UnixFileMode.UserExecute);
            }
        }

        /// <summary>
        /// Downloads the .NET runtime
        /// </summary>
        /// <param name="logger">An ILogger object.</param>
        /// <param name="dataPath">The data path to download the runtime installer.</param>
        /// <param name="runtime">The runtime info.</param>
        /// <returns>The installer file path.</returns>
        private static string DownloadRuntime(ILogger logger, string dataPath, RuntimeInfo runtime)
        {
            // The file name comes from the runtime name, for example
            // "Microsoft.AspNetCore.App.exe", so each runtime gets its own file.
            var installerFilePath = Path.Combine(dataPath, $"{runtime.Name}.exe");

            // Download .NET runtime installation to temp directory.
            logger.Log($"Downloading \"{runtime.Url}\" to \"{installerFilePath}\".");
            // The download is synchronous. Network or HTTP errors throw and end the whole run.
            using (WebClient webClient = new WebClient())
            {
                webClient.DownloadFile(runtime.Url, installerFilePath);
            }
            return installerFilePath;
        }

        /// <summary>
        /// Installs the .NET runtime
        /// </summary>
        /// <param name="logger">An ILogger object.</param>
        /// <param name="installerFilePath">The .NET runtime installer file path.</param>
        /// <param name="dataPath">The data path.</param>
        /// <param name="runtime">The runtime info.</param>
        private static void InstallRuntime(ILogger logger, string installerFilePath, string dataPath, RuntimeInfo runtime)
        {
            // Start .NET installation and wait for it to finish.
            string logFileName = $"{runtime.Name}Log";
            string log = Path.Combine(dataPath, $"{logFileName}.txt");
            // /quiet shows no UI. /norestart defers any needed reboot, which exit code 3010 then
            // reports.
            string arguments = $"/install /quiet /norestart /log \"{log}\"";
            var processResult = ProcessHelpers.Execute(logger, installerFilePath, arguments);
            // 3010 is ERROR_SUCCESS_REBOOT_REQUIRED: installed, a restart is pending.
            if (processResult.ExitCode == 0 || processResult.ExitCode == 3010)
            {
                logger.Log($"\"{Path.GetFileName(installerFilePath)}\" installation successfully.");
                return;
            }

            logger.Log($"\"{Path.GetFileName(installerFilePath)}\" installation failed.");

            if (!string.IsNullOrEmpty(processResult.Error))
                logger.Log($"\"{Path.GetFileName(installerFilePath)}\" output: {processResult.Error}");

            // The wildcard also collects any extra log files whose names start with the base log
            // name.
            var logFiles = Directory.GetFiles(dataPath, $"{logFileName}*.txt");
            foreach (var logFile in logFiles)
            {
                logger.Log($"\"{Path.GetFileName(installerFilePath)}\" log: {File.ReadAllText(logFile)}");
            }
            // ManageRuntimes catches this exception, logs it and returns false.
            throw new Exception($"{runtime.Name} installation failed.");
        }
    }
} 
