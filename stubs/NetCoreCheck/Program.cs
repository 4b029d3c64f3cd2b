// Stand-in for Microsoft's NetCoreCheck.exe (the Windows .NET runtime check that 022's RuntimeManager embeds and runs):
// exits 0 when `dotnet --list-runtimes` lists a runtime that meets the requested name, version and roll-forward policy.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace NetCoreCheck
{
    public static class Program
    {
        private const int Found = 0;

        private const int NotFound = 1;

        private const int InvalidArguments = 2;

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i + 1 < args.Length; i += 2)
                options[args[i]] = args[i + 1];
            options.TryGetValue("--logFile", out var logFilePath);
            void Log(string message)
            {
                if (!string.IsNullOrEmpty(logFilePath))
                    File.AppendAllText(logFilePath, message + Environment.NewLine);
            }

            if (!options.TryGetValue("--runtimename", out var runtimeName) ||
                !options.TryGetValue("--runtimeversion", out var runtimeVersion) ||
                !Version.TryParse(runtimeVersion.Split('-', '+')[0], out var requestedVersion))
            {
                Log("Usage: NetCoreCheck --runtimename <name> --runtimeversion <version> [--rollforwardpolicy <policy>] [--logFile <path>]");
                return InvalidArguments;
            }
            var policy = options.TryGetValue("--rollforwardpolicy", out var rollForwardPolicy) ? rollForwardPolicy : "Minor";
            Func<Version, bool> accepts = policy.ToLowerInvariant() switch
            {
                "disable" => installed => installed == requestedVersion,
                "latestpatch" => installed => installed.Major == requestedVersion.Major && installed.Minor == requestedVersion.Minor && installed >= requestedVersion,
                "minor" or "latestminor" => installed => installed.Major == requestedVersion.Major && installed >= requestedVersion,
                "major" or "latestmajor" => installed => installed >= requestedVersion,
                _ => null
            };
            if (accepts == null)
            {
                Log($"Unknown roll forward policy \"{policy}\".");
                return InvalidArguments;
            }

            // The dotnet host of the installation this check itself runs on.
            var dotnet = Path.GetFullPath(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "..", "..", "..", "dotnet"));
            Log($"Checking {runtimeName} {runtimeVersion} (roll forward policy {policy}) with \"{dotnet} --list-runtimes\".");
            var startInfo = new ProcessStartInfo(dotnet, "--list-runtimes") { RedirectStandardOutput = true, UseShellExecute = false };
            using var process = Process.Start(startInfo);
            var lines = process.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            process.WaitForExit();

            // Each line reads "<name> <version> [<path>]".
            var installedVersions = lines.Select(line => line.Split(' ')).Where(parts => parts.Length > 1 && parts[0] == runtimeName).Select(parts => parts[1]).ToList();
            Log($"Installed {runtimeName} versions: {(installedVersions.Count > 0 ? string.Join(", ", installedVersions) : "none")}.");
            var match = installedVersions.FirstOrDefault(version => Version.TryParse(version.Split('-', '+')[0], out var installed) && accepts(installed));
            Log(match != null ? $"{runtimeName} {match} meets the requirement." : $"No installed {runtimeName} meets the requirement.");
            return match != null ? Found : NotFound;
        }
    }
}
