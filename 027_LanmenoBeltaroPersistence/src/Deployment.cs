using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Exposes functionality that enables solutions to be compressed and extracted.
    /// </summary>
    public static class Deployment
    {
        /// <summary>
        /// Compresses a solution in the specified directory into a file at the specified path.
        /// </summary>
        /// <param name="solutionFolderPath">The path of the solution folder to compress.</param>
        /// <param name="compressedSolutionFilePath">The path of the resulting compressed file.</param>
        public static void Compress(string solutionFolderPath, string compressedSolutionFilePath)
        {
            // Validation runs before the existing archive is deleted, so a folder without exactly
            // one solution file leaves any previous archive untouched.
            ValidateCompress(solutionFolderPath);
            // ZipFile.CreateFromDirectory throws if the destination file already exists, so an
            // earlier archive at this path is removed first.
            if (File.Exists(compressedSolutionFilePath))
            {
                File.Delete(compressedSolutionFilePath);
            }
            // Only BELTARO files are copied into a fresh temporary folder, so other content in the
            // solution folder, such as the hidden staging folder, is left out of the archive.
            var tempFolder = GetTempFolder();
            try
            {
                CopySolutionFilesToTempFolder(solutionFolderPath, tempFolder);
                ZipFile.CreateFromDirectory(tempFolder.FullName, compressedSolutionFilePath);
            }
            finally
            {
                // Cleanup runs even when copying or zipping fails; a failed delete is swallowed so
                // it cannot hide the original exception.
                TryDelete(tempFolder);
            }
        }

        /// <summary>
        /// Extracts a compressed solution from a file at a specified path, into a specified directory.
        /// </summary>
        /// <param name="compressedSolutionFilePath">The path of the compressed solution file.</param>
        /// <param name="extractedSolutionDirectory">The path of the folder to extract the solution into.</param>
        public static void Extract(string compressedSolutionFilePath, string extractedSolutionDirectory)
        {
            // The archive is checked before anything is written, so a rejected archive never
            // leaves partial output in the target folder.
            ValidateExtract(compressedSolutionFilePath, extractedSolutionDirectory);
            ZipFile.ExtractToDirectory(compressedSolutionFilePath, extractedSolutionDirectory);
        }

        /// <summary>
        /// Ensures the specified folder exists and contains exactly one solution file.
        /// </summary>
        /// <param name="solutionFolderPath">The path of the solution folder to validate.</param>
        private static void ValidateCompress(string solutionFolderPath)
        {
            if (!Directory.Exists(solutionFolderPath))
            {
                throw new DirectoryNotFoundException($"Directory \"{solutionFolderPath ?? "NULL"}\" does not exist.");
            }
            // This search covers only the top level of the folder, so a solution file in a
            // subfolder is not counted.
            var solutionFiles = Directory.GetFiles(solutionFolderPath, "*.solution");
            // Zero or more than one solution file is rejected, because the archive must resolve to
            // a single solution.
            if (!solutionFiles.Any())
            {
                throw new Exception($"Directory \"{solutionFolderPath}\" contains no solution files.");
            }
            if (solutionFiles.Length > 1)
            {
                throw new Exception($"Directory \"{solutionFolderPath}\" contains multiple solution files.");
            }
        }

        /// <summary>
        /// Ensures the compressed file exists and contains exactly one solution file, and that the target folder is empty.
        /// </summary>
        /// <param name="compressedSolutionFilePath">The path of the compressed solution file.</param>
        /// <param name="extractedSolutionDirectory">The path of the folder to extract the solution into.</param>
        private static void ValidateExtract(string compressedSolutionFilePath, string extractedSolutionDirectory)
        {
            if (!File.Exists(compressedSolutionFilePath))
            {
                throw new FileNotFoundException($"File \"{compressedSolutionFilePath ?? "NULL"}\" does not exist.");
            }
            // A missing target folder is accepted, and extraction creates it; an existing folder
            // must contain neither files nor subfolders.
            if (Directory.Exists(extractedSolutionDirectory))
            {
                if (Directory.GetFiles(extractedSolutionDirectory).Any() || Directory.GetDirectories(extractedSolutionDirectory).Any())
                {
                    throw new Exception($"Directory \"{extractedSolutionDirectory}\" is not empty.");
                }
            }
            using var archive = ZipFile.OpenRead(compressedSolutionFilePath);
            // Unlike compression, entries at any depth are counted, and the extension match
            // ignores case, so "A.SOLUTION" also counts.
            var solutionEntries = archive.Entries
                .Where(z => Path.GetExtension(z.FullName).TrimStart('.').Equals("solution", StringComparison.OrdinalIgnoreCase));
            if (!solutionEntries.Any())
            {
                throw new Exception($"File \"{compressedSolutionFilePath}\" contains no solution files.");
            }
            // Count() enumerates the filtered entries again; this works only because the archive
            // stays open until the method returns.
            if (solutionEntries.Count() > 1)
            {
                throw new Exception($"File \"{compressedSolutionFilePath}\" contains multiple solution files.");
            }
        }

        /// <summary>
        /// Gets a uniquely named folder within the system's temporary folder.
        /// </summary>
        /// <returns>The temporary folder.</returns>
        private static DirectoryInfo GetTempFolder()
        {
            // The "N" format gives 32 hex digits with no hyphens, so concurrent compressions each
            // get their own folder.
            return new DirectoryInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Copies the solution's files into the specified temporary folder.
        /// </summary>
        /// <param name="solutionFolderPath">The path of the solution folder.</param>
        /// <param name="tempFolder">The folder to copy the files into.</param>
        private static void CopySolutionFilesToTempFolder(string solutionFolderPath, DirectoryInfo tempFolder)
        {
            var solutionFolder = new DirectoryInfo(solutionFolderPath);
            var fileCopier = new FileCopier(solutionFolder, tempFolder);
            // GetSolutionFiles recurses only into BELTARO-extension subfolders, so the copied tree
            // matches the persisted solution layout.
            foreach (var solutionFile in solutionFolder.GetSolutionFiles())
            {
                fileCopier.Copy(solutionFile);
            }
        }

        /// <summary>
        /// Attempts to delete the specified folder and its contents, ignoring any failures.
        /// </summary>
        /// <param name="folder">The folder to delete.</param>
        private static void TryDelete(DirectoryInfo folder)
        {
            try
            {
                folder.Delete(true);
            }
            catch
            {
            }
        }
    }
}
