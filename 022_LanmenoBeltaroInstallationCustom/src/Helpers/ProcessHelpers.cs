/*
 * Runs an executable with no window, waits for it to exit, and returns its exit code together with
 * everything it wrote to standard error. The launch is logged first, and a missing file throws
 * FileNotFoundException before any process starts.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Log;

namespace Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Helpers
{
    internal static class ProcessHelpers
    {
        public class ProcessResult
        {
            public int ExitCode { get; internal set; }

            public string Error { get; internal set; }
        }

        public static ProcessResult Execute(ILogger logger, string fileName, string arguments)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException($"Cannot locate file \"{fileName}\".");

            if (string.IsNullOrEmpty(arguments))
                logger.Log($"Executing \"{fileName}\" with no arguments.");
            else
                logger.Log($"Executing \"{fileName}\" with arguments \"{arguments}\".");

            using (var process = new Process())
            {
                // UseShellExecute must be false, or standard error cannot be redirected.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.FileName = fileName;
                if (!string.IsNullOrEmpty(arguments))
                    process.StartInfo.Arguments = arguments;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;

                var errorData = new StringBuilder();
                process.StartInfo.RedirectStandardError = true;
                process.ErrorDataReceived += (sender, args) =>
                {
                    // A null Data value marks the end of the stream and is skipped.
                    if (args.Data != null)
                        errorData.AppendLine(args.Data);
                };

                process.Start();
                // Reading starts after Start and keeps running while WaitForExit blocks, so the
                // error pipe is emptied during the wait.
                process.BeginErrorReadLine();
                process.WaitForExit();
                return new ProcessResult() { ExitCode = process.ExitCode, Error = errorData.ToString() };
            }
        }
    }
} 
