/*
 * Builds the paths of the working folder tree under a solution directory and creates the folders.
 * Instances can only be built inside the assembly and expose the resulting paths as read-only
 * properties. GetRootDirectory is public and static, so other code can work out the same root path
 * without touching the disk.
 */
using System;
using System.IO;

namespace Lanmeno.Beltaro.TestRunner.Api.Folders
{
    /// <summary>
    /// Lays out the working folders beside a solution: &lt;solution&gt;/.test_runner with Packages,
    /// Binaries and Log inside, all created on construction.
    /// </summary>
    public class TestRunnerFolder
    {
        /// <summary>
        /// Null, empty or whitespace paths are rejected with a plain Exception. RootDirectory must
        /// be set before the subfolder paths, because they are combined from it.
        /// </summary>
        internal TestRunnerFolder(string solutionDirectory)
        {
            if (string.IsNullOrWhiteSpace(solutionDirectory))
            {
                throw new Exception($"{nameof(solutionDirectory)} is required.");
            }

            SolutionDirectory = solutionDirectory;
            InitializeRootDirectory();

            PackagesDirectory = Path.Combine(RootDirectory, packagesFolderName);
            BinariesDirectory = Path.Combine(RootDirectory, binariesFolderName);
            LogDirectory = Path.Combine(RootDirectory, logFolderName);

            // Directory.CreateDirectory creates any missing parents and does nothing when the
            // folder already exists, so constructing twice for the same solution is harmless.
            Directory.CreateDirectory(PackagesDirectory);
            Directory.CreateDirectory(BinariesDirectory);
            Directory.CreateDirectory(LogDirectory);
        }

        public static readonly string rootFolderName = ".test_runner";
        private static readonly string packagesFolderName = "Packages";
        private static readonly string binariesFolderName = "Binaries";
        private static readonly string logFolderName = "Log";

        public string SolutionDirectory { get; }

        /// <summary>
        /// Set once by InitializeRootDirectory. Checksum skips every path that starts with it when
        /// it hashes the solution.
        /// </summary>
        public string RootDirectory { get; private set; }

        public string PackagesDirectory { get; }

        public string BinariesDirectory { get; }

        public string LogDirectory { get; }

        /// <summary>
        /// Strips trailing separators first, so "/Sln/" and "/Sln" both give "/Sln/.test_runner".
        /// </summary>
        public static string GetRootDirectory(string solutionDirectory)
        {
            return Path.Combine(solutionDirectory.TrimEnd('\\').TrimEnd('/'), rootFolderName);
        }

        private void InitializeRootDirectory()
        {
            RootDirectory = GetRootDirectory(SolutionDirectory);

            if (!Directory.Exists(RootDirectory))
            {
                Directory.CreateDirectory(RootDirectory);
            }
        }
    }
}
