using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanmeno.Beltaro.Common.SDK.Helpers;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Server.API.Manager;

namespace Lanmeno.Beltaro.Server.API.Helpers
{
    /// <summary>
    /// Lays out each solution as Active/&lt;name&gt; with bin, Log, Version/&lt;n&gt; and
    /// History/&lt;n&gt; subfolders; removed solutions move to Removed/&lt;name&gt;_&lt;n&gt;.
    /// Version and history folders are numbered from 1 upward.
    /// </summary>
    internal static class SolutionDirectoryHelper
    {
        private const string activeSolutionPathName = "Active";
        private const string removeSolutionPathName = "Removed";
        private const string binPathName = "bin";
        private const string historyPathName = "History";
        private const string versionPathName = "Version";
        private const string logPathName = "Log";
        private const string solutionSettingsFileName = "server.config";

        private static readonly string activeSolutionsBasePath;
        private static readonly string removedSolutionsBasePath;
        private static readonly Logger logger;

        /// <summary>
        /// The base directories are created once, when the type is first used, so every later
        /// method can assume Active and Removed exist.
        /// </summary>
        static SolutionDirectoryHelper()
        {
            // One-off creation of the base directories to store the solutions.

            activeSolutionsBasePath = Path.Combine(Configuration.SolutionsPath, activeSolutionPathName);
            Directory.CreateDirectory(activeSolutionsBasePath);
            removedSolutionsBasePath = Path.Combine(Configuration.SolutionsPath, removeSolutionPathName);
            Directory.CreateDirectory(removedSolutionsBasePath);
            logger = LogManager.Instance.GetCurrentClassLogger();
        }

        /// <summary>
        /// Creates a new solution file structure for the specified solution file.
        /// </summary>
        /// <param name="uploadedSolutionFileName">Name of the specified solution file.</param>
        /// <param name="uploadedSolutionFile">Binary stream describing the solution file.</param>
        /// <param name="comments">User-entered comments to accompany this solution file update.</param>
        /// <param name="user">The user performing the solution file update.</param>
        /// <param name="solutionInfo">Information about the created solution.</param>
        public static void CreateNewSolutionStructure(string uploadedSolutionFileName, Stream uploadedSolutionFile, string comments,
            string user, out SolutionRuntimeInfo solutionInfo)
        {
            logger.Log(LogLevel.Information, "CreateNewSolutionStructure. uploadedSolutionFileName: {0}, uploadedSolutionFile: {1}, comments: {2}, user: {3}",
                uploadedSolutionFileName, uploadedSolutionFile, comments, user);

            // Create the file system structure for the solution.

            string solutionPath;
            string versionPath;
            string historyPath;
            // The solution name is taken from the file name without its extension, so
            // "Orders.lsoz" becomes the folder Active/Orders. Passing true makes this throw when
            // that folder already exists.
            CreateSolutionPaths(Path.GetFileNameWithoutExtension(uploadedSolutionFileName), true, out solutionPath, out versionPath, out historyPath);

            // Put the solution file in the appropriate directories.
            // Update the semi-structured (JSON) comments file.
            
            var versionComments = VersionComments.Load(versionPath);
            string solutionFilePath;
            // The file is written to the new version and history folders before the comments are
            // saved, so FileUpdateData is set on versionComments before Save runs.
            UpdateSolutionFile(versionPath, historyPath, uploadedSolutionFileName, uploadedSolutionFile, user, ref versionComments, out solutionFilePath);
            // Comments are assigned after UpdateSolutionFile, so they replace whatever was copied
            // from the previous version.
            versionComments.Comments = comments;

            // Create the new version folder with the saved comments to store the particular instance of the update.
            // Create the new history folder with the saved comments (and the revised solution file) to retain the history of the update.

            versionComments.Save(versionPath);
            // The same comments are written to the history folder as an Update entry, with a
            // snapshot of the version comments.
            SaveHistoryComments(historyPath, HistoryComments.ActionType.Update, user, comments, versionComments);

            // Create the information for the uploaded solution.

            solutionInfo = SolutionRuntimeInfo.Create(solutionPath);
        }

        /// <summary>
        /// Updates the solution file structure for the specified solution file.
        /// </summary>
        /// <param name="solutionName">The unique name of the solution to update.</param>
        /// <param name="uploadedSolutionFileName">Name of the specified solution file.</param>
        /// <param name="uploadedSolutionFile">Binary stream describing the solution file.</param>
        /// <param name="comments">User-entered comments to accompany this solution file update.</param>
        /// <param name="user">The user performing the solution file update.</param>
        /// <param name="solutionFilePath">The full path to the uploaded solution file.</param>
        public static void UpdateSolutionStructure(string solutionName, string uploadedSolutionFileName, Stream uploadedSolutionFile,
            string comments, string user, out string solutionFilePath)
        {
            logger.Log(LogLevel.Information, "UpdateSolutionStructure. solutionName: {0}, uploadedSolutionFileName: {1}, uploadedSolutionFile: {2}, comments: {3}, user: {4}",
                solutionName, uploadedSolutionFileName, uploadedSolutionFile, comments, user);

            // Create the next structure in the history path.  This will also create any missing underlying structures.

            string solutionPath;
            string versionPath;
            string historyPath;
            // Passing false lets an existing solution folder be reused; only new Version and
            // History folders are added.
            CreateSolutionPaths(solutionName, false, out solutionPath, out versionPath, out historyPath);

            // Create the new version folder from the previous version folder.
            // Overwrite the solution file, save comments.

            var versionComments = VersionComments.Load(versionPath);
            // When the stream is null no file is written and solutionFilePath comes back empty.
            // The new version then keeps only the settings and comments copied from the previous
            // version.
            UpdateSolutionFile(versionPath, historyPath, uploadedSolutionFileName, uploadedSolutionFile, user, ref versionComments, out solutionFilePath);
            versionComments.Comments = comments;

            // Update the version folder with the save comments to store the particular instance of the update.
            // Create the new history folder with the saved comments (and the revised solution file) to retain the history of the update.

            versionComments.Save(versionPath);
            SaveHistoryComments(historyPath, HistoryComments.ActionType.Update, user, comments, versionComments);
        }

        /// <summary>
        /// Downloads the specified solution.
        /// </summary>
        /// <param name="solutionName">The solution to download.</param>
        /// <param name="filePath">Path to the solution file.</param>
        /// <param name="fileContentType">Content Type of the the solution file.</param>
        public static void DownloadSolution(string solutionName, out string filePath, out string fileContentType)
        {
            logger.Log(LogLevel.Information, "DownloadSolution. solutionName: {0}", solutionName);
            fileContentType = "application/lsoz";

            string solutionSettingsFilePath;
            GetCurrentFiles(solutionName, out filePath, out solutionSettingsFilePath);
        }

        /// <summary>
        /// Removes the file structure that is solution.
        /// </summary>
        /// <param name="solutionName">The unique name of the solution to remove.</param>
        public static void RemoveSolutionStructure(string solutionName)
        {
            logger.Log(LogLevel.Information, "RemoveSolutionStructure. solutionName: {0}", solutionName);

            // Move the current solution structure to the removed path.

            string solutionPath = CombineWithinBase(activeSolutionsBasePath, solutionName);
            // Fails early with a clear message instead of letting Directory.Move throw on a
            // missing source.
            if (!Directory.Exists(solutionPath))
            {
                throw new Exception(string.Format("Solution directory [{0}] does not exist.", solutionPath));
            }
            // The suffix is the first free number, so removing the same name twice yields
            // Removed/<name>_1 and then Removed/<name>_2.
            string removedSolutionPath = CreateNextRemovedSolutionPath(solutionName);
            Directory.Move(solutionPath, removedSolutionPath);
        }

        /// <summary>
        /// Indicates whether a given solution has an additional version for rollback.
        /// </summary>
        /// <param name="solutionName">The unique name of the solution to check.</param>
        /// <returns>True, if the specified solution has versions available for rollback; otherwise, false.</returns>
        public static bool CanRollbackSolution(string solutionName)
        {
            string versionBasePath = Path.Combine(CombineWithinBase(activeSolutionsBasePath, solutionName), versionPathName);
            if (!Directory.Exists(versionBasePath))
            {
                throw new Exception(string.Format("Version base directory [{0}] does not exist.", versionBasePath));
            }

            // More than one version folder is needed, because rolling back deletes the latest one
            // and at least one must remain.
            return Directory.GetDirectories(versionBasePath).Length > 1;
        }

        /// <summary>
        /// Rolls back the specified solution.
        /// </summary>
        /// <param name="solutionName">The solution to roll back.</param>
        public static void RollbackSolutionStructure(string solutionName, string comments, string user)
        {
            logger.Log(LogLevel.Information, "RollbackSolutionStructure. solutionName: {0}, comments: {1}, user: {2}", solutionName, comments, user);
            if (!CanRollbackSolution(solutionName))
            {
                throw new Exception(string.Format("Cannot roll back solution [{0}]. ", solutionName));
            }

            // Get latest version folder and solution file path from it.
            // Create the next history folder, copy the solution file to the new history folder.

            string latestVersionFolder = GetLatestVersionPath(solutionName);
            string solutionFilePath = GetSolutionFilePath(latestVersionFolder);
            string solutionSettingsFilePath = GetSolutionSettingsFilePath(latestVersionFolder);
            string solutionPath = CombineWithinBase(activeSolutionsBasePath, solutionName);
            string historyPath = CreateNextHistoryPath(solutionPath);
            // The outgoing version's files are copied into a new history folder before that
            // version is deleted, so the history keeps what was rolled away.
            File.Copy(solutionFilePath, Path.Combine(historyPath, Path.GetFileName(solutionFilePath)));
            if (!string.IsNullOrEmpty(solutionSettingsFilePath) && File.Exists(solutionSettingsFilePath))
            {
                File.Copy(solutionSettingsFilePath, Path.Combine(historyPath, Path.GetFileName(solutionSettingsFilePath)));
            }

            // Create the rollback comments in the history folder and delete the current version folder.

            new HistoryComments
            {
                Action = HistoryComments.ActionType.Rollback,
                User = user,
                Date = DateTime.Now,
                Comments = comments,
                Version = VersionComments.Load(latestVersionFolder)
            }.Save(historyPath);
            
            // Deleting the highest-numbered version makes the previous one current again. Version
            // numbers are count + 1, so the next upload reuses the deleted number.
            Directory.Delete(latestVersionFolder, true);
        }

        /// <summary>
        /// Gets the Bin path from the specified solution.
        /// </summary>
        /// <param name="solutionName">The solution to retrieve the Bin path from.</param>
        public static string GetBinPathFromName(string solutionName)
        {
            string binPath = Path.Combine(CombineWithinBase(activeSolutionsBasePath, solutionName), binPathName);
            if (!Directory.Exists(binPath))
            {
                throw new Exception(string.Format("Bin directory [{0}] does not exist.", binPath));
            }
            return binPath;
        }

        /// <summary>
        /// Gets the Log path from the specified solution.
        /// </summary>
        /// <param name="solutionName">The solution to retrieve the Log path from.</param>
        public static string GetLogPathFromName(string solutionName)
        {
            string logPath = Path.Combine(CombineWithinBase(activeSolutionsBasePath, solutionName), logPathName);
            if (!Directory.Exists(logPath))
            {
                throw new Exception(string.Format("Log directory [{0}] does not exist.", logPath));
            }
            return logPath;
        }

        /// <summary>
        /// Validates the structure and name of the specified file.  This includes ensuring we have a valid file or empty stream for the uploaded
        /// solution and that the name of the file matches the name of the solution being updated.
        /// </summary>
        /// <param name="existingSolutionName">The name of the solution being updated to validate against.</param>
        /// <param name="uploadedSolutionFileName">The name of the uploaded solution file.</param>
        /// <param name="uploadedSolutionFileStream">The Stream to the uploaded solution file.</param>
        public static void ValidateInputFileParameters(string existingSolutionName, string uploadedSolutionFileName, Stream uploadedSolutionFileStream)
        {
            ValidateSolutionFiles(existingSolutionName, uploadedSolutionFileStream);
            ValidateUploadedSolutionFile(existingSolutionName, uploadedSolutionFileName, uploadedSolutionFileStream);
        }

        /// <summary>
        /// Gets all of the update history (in memory only) for the specified solution.  DOES NOT load the actual solution files from disk.
        /// </summary>
        /// <param name="solutionName">The unique name of the solution to get the update history for.</param>
        /// <returns>An array of all in memory update history for the specified solution; an empty array is returned if no solution history is available.</returns>
        public static SolutionUpdateHistory[] GetSolutionUpdateHistory(string solutionName)
        {
            string versionBasePath = Path.Combine(CombineWithinBase(activeSolutionsBasePath, solutionName), versionPathName);
            if (!Directory.Exists(versionBasePath))
            {
                throw new Exception(string.Format("Version base directory [{0}] does not exist.", versionBasePath));
            }
            List<SolutionUpdateHistory> solutionUpdateHistoryList = new List<SolutionUpdateHistory>();
            string[] versionFolders = Directory.GetDirectories(versionBasePath);
            IEnumerable<string> orderedFolders = versionFolders.OrderByDescending(name =>
            {
                // Sorting is numeric, so "10" comes after "9". A version folder whose name is not
                // an integer makes Int32.Parse throw and fails the whole call.
                return Int32.Parse(name.Replace(versionBasePath, string.Empty).Trim(Path.DirectorySeparatorChar));
            });
            foreach (string folder in orderedFolders)
            {
                solutionUpdateHistoryList.Add(new SolutionUpdateHistory()
                {
                    Version = folder.Replace(versionBasePath, string.Empty).Trim(Path.DirectorySeparatorChar),
                    VersionComments = VersionComments.Load(folder)
                });
            }
            return solutionUpdateHistoryList.ToArray();
        }

        /// <summary>
        /// Gets the date limited log file (today's log) stream for the specified solution.
        /// </summary>
        /// <param name="solutionName">The unique name of the solution to get the log for.</param>
        /// <param name="date">The effective date of the log file to be returned.</param>
        /// <returns>A Stream to the date limited log file (today's) for the specified solution.  If no solution log exists, an null/empty stream will be returned.</returns>
        public static StreamReader GetSolutionLog(string solutionName, DateTime date)
        {
            string logFilePath = GetSolutionLogFilePath(solutionName, date);
            // A missing log file for that day returns StreamReader.Null rather than throwing. A
            // missing Log directory still throws in GetLogPathFromName.
            if (!File.Exists(logFilePath))
                return StreamReader.Null;
            // FileShare.ReadWrite lets the file open while the solution's logger still has it open
            // for writing.
            return new StreamReader(new FileStream(logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }

        /// <summary>
        /// Gets the date limited log file path (today's log) for the specified solution.
        /// </summary>
        /// <param name="solutionName">The unique name of the solution to get the log file path for.</param>
        /// <param name="date">The effective date of the log file path to be returned.</param>
        /// <returns>A fully qualified path of the date limited log file (today's) for the specified solution.</returns>
        public static string GetSolutionLogFilePath(string solutionName, DateTime date)
        {
            // For 5 March 2024 the file name is "Solution_2024-03-05.txt".
            return Path.Combine(GetLogPathFromName(solutionName), string.Format("Solution{0}.txt", date.ToString("_yyyy-MM-dd")));
        }

        /// <summary>
        /// Gets the solutions that are current loaded in the solutions directory.
        /// </summary>
        /// <returns>An array of solutions that are loaded in the solutions directory.</returns>
        public static SolutionRuntimeInfo[] GetActiveSolutions()
        {
            // Go through all the directories in the existing solutions root directories, checking each as we go, building the solutions.

            return Directory.GetDirectories(activeSolutionsBasePath).Select(s => SolutionRuntimeInfo.Create(s)).ToArray();
        }

        /// <summary>
        /// Gets the current solution and solution configuration (if one exists).  This does not return removed or inactive solutions.
        /// </summary>
        /// <param name="solutionName">The unique solution name to retrieve the information for.</param>        
        /// <param name="solutionFilePath">The fully qualified path to the solution file.</param>
        /// <param name="solutionSettingsFilePath">The fully qualified path to the solution settings file.</param>
        internal static void GetCurrentFiles(string solutionName, out string solutionFilePath, out string solutionSettingsFilePath)
        {
            string versionPath = GetLatestVersionPath(solutionName);
            solutionFilePath = GetSolutionFilePath(versionPath);
            solutionSettingsFilePath = GetSolutionSettingsFilePath(versionPath);
        }

        /// <summary>
        /// Checks whether the specified file or Stream to the uploaded solution file exist.  An exception will be thrown if we do not have 
        /// either a file name for an existing solution or if the uploaded solution file is empty.
        /// </summary>
        /// <param name="existingSolutionName">The existing name of the solution being updated.</param>
        /// <param name="uploadedSolutionFileStream">Metadata describing the uploaded solution file.</param>
        private static void ValidateSolutionFiles(string existingSolutionName, Stream uploadedSolutionFileStream)
        {
            // Does not have enough information to proceed.

            if (string.IsNullOrEmpty(existingSolutionName) && uploadedSolutionFileStream == null)
            {
                // Neither a solution name nor a file was given, so there is nothing to create or
                // update.
                throw new Exception("No solution file was specified.");
            }

            // Check out our request for an update.

            if (!string.IsNullOrEmpty(existingSolutionName) && uploadedSolutionFileStream == null)
            {
                throw new Exception("At least one file must be updated.");
            }
        }

        /// <summary>
        /// Validates the specified uploaded solution file against the specified solution name
        /// ensuring that we do not attempt to upload a solution with another name.
        /// </summary>
        /// <param name="existingSolutionName">The name of the existing solution being updated.</param>
        /// <param name="uploadedSolutionFileName">The file name of the uploaded solution.</param>
        /// <param name="uploadedSolutionFileStream">The Stream to the uploaded solution file.</param>
        private static void ValidateUploadedSolutionFile(string existingSolutionName, string uploadedSolutionFileName, Stream uploadedSolutionFileStream)
        {
            if (uploadedSolutionFileStream != null)
            {
                // Check whether we have a valid solution file.
                if (!Path.GetExtension(uploadedSolutionFileName).Equals(".lsoz", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new Exception("Invalid solution file type specified.  Expected file of type *.lsoz.");
                }
                // This check runs on the stream before the name comparison. UpdateSolutionFile
                // resets Position to 0 before copying, so reading the stream here does not affect
                // what is stored.
                Beltaro4Helpers.CheckIsBeltaro4Solution(uploadedSolutionFileName, uploadedSolutionFileStream, true);

                string fileName = Path.GetFileNameWithoutExtension(uploadedSolutionFileName);
                // Do not let the user upload a different solution without specifying an explicit new solution by not specifying a solution name.
                if (!String.IsNullOrEmpty(existingSolutionName) && !existingSolutionName.Equals(fileName, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new Exception(string.Format("The solution file name [{0}] must match the solution name [{1}].", uploadedSolutionFileName, existingSolutionName));
                }
            }
        }

        /// <summary>
        /// Creates the file structure for the solution.
        /// </summary>
        /// <param name="solutionName">The unique name of the solution to create the structure for.</param>
        /// <param name="checkForExistingDirectory">Indicates whether to check for the existing solution directory.</param>
        /// <param name="solutionPath">The core solution path.</param>
        /// <param name="versionPath">The next version path.</param>
        /// <param name="historyPath">The next history path.</param>
        private static void CreateSolutionPaths(string solutionName, bool checkForExistingDirectory, out string solutionPath, out string versionPath, out string historyPath)
        {
            solutionPath = CombineWithinBase(activeSolutionsBasePath, solutionName);
            // The non-short-circuit & evaluates both sides. The result matches && here, because
            // Directory.Exists has no side effect.
            if (Directory.Exists(solutionPath) & checkForExistingDirectory)
            {
                throw new Exception(string.Format("Solution directory [{0}] already exists.", solutionPath));
            }
            Directory.CreateDirectory(solutionPath);
            Directory.CreateDirectory(Path.Combine(solutionPath, binPathName));
            Directory.CreateDirectory(Path.Combine(solutionPath, logPathName));
            // The version folder is created before the history folder. A failure while creating
            // the history folder leaves the new version folder in place.
            versionPath = CreateNextVersionPath(solutionPath);
            historyPath = CreateNextHistoryPath(solutionPath);
        }

        /// <summary>
        /// Creates the structure for the next new path item under the solution's Version path.  Be default, this will be "1".
        /// </summary>
        /// <param name="solutionPath">The core solution path to create the structures for.</param>
        /// <returns>The full path to the created version path structure.</returns>
        private static string CreateNextVersionPath(string solutionPath)
        {
            string versionBasePath = Path.Combine(solutionPath, versionPathName);
            Directory.CreateDirectory(versionBasePath);
            string[] solutionVersions = Directory.GetDirectories(versionBasePath);
            // The next number is the folder count + 1, so folders 1..3 give "4". If a gap exists,
            // e.g. 1 and 3, the count gives "3", which already exists and throws below.
            string versionPath = Path.Combine(versionBasePath, (solutionVersions.Length + 1).ToString());
            if (Directory.Exists(versionPath))
            {
                throw new Exception(string.Format("Version directory [{0}] already exists.", versionPath));
            }
            Directory.CreateDirectory(versionPath);
            try
            {
                if (solutionVersions.Length > 0)
                {
                    IEnumerable<string> orderedFolders = solutionVersions.OrderBy(name =>
                    {
                        return Int32.Parse(name.Replace(versionBasePath, string.Empty).Trim(Path.DirectorySeparatorChar));
                    });
                    // After a numeric sort, Last() is the previous version, and its settings and
                    // comments carry forward into the new one.
                    string previousVersionPath = orderedFolders.Last();
                    string solutionSettingsFilePath = GetSolutionSettingsFilePath(previousVersionPath);
                    if (!string.IsNullOrEmpty(solutionSettingsFilePath) && File.Exists(solutionSettingsFilePath))
                    {
                        File.Copy(solutionSettingsFilePath, Path.Combine(versionPath, Path.GetFileName(solutionSettingsFilePath)));
                    }
                    VersionComments.Copy(previousVersionPath, versionPath);
                }
                else
                {
                    VersionComments.SaveEmpty(versionPath);
                }
            }
            catch
            {
                // If something went wrong getting the comments file, clear the new version folder.
                Directory.Delete(versionPath, true);
                throw;
            }

            return versionPath;
        }

        /// <summary>
        /// Creates the structure for the next new path item under the solution's History path.  Be default, this will be "1".
        /// </summary>
        /// <param name="solutionPath">The core solution path to create the structures for.</param>
        /// <returns>The full path to the created history path structure.</returns>
        private static string CreateNextHistoryPath(string solutionPath)
        {
            string historyBasePath = Path.Combine(solutionPath, historyPathName);
            Directory.CreateDirectory(historyBasePath);
            // Uses the same count + 1 numbering as the version folders. History is never deleted,
            // so its numbers keep rising past rollbacks.
            string historyPath = Path.Combine(historyBasePath, (Directory.GetDirectories(historyBasePath).Length + 1).ToString());
            if (Directory.Exists(historyPath))
            {
                throw new Exception(string.Format("History directory [{0}] already exists.", historyPath));
            }
            Directory.CreateDirectory(historyPath);
            return historyPath;
        }

        /// <summary>
        /// Gets the path to the most recent version of the specified solution.
        /// </summary>
        /// <param name="solutionName">The unique name of the solution to get the most recent version folder for.</param>
        /// <returns>The full path to the most recent version of the specified solution.</returns>
        private static string GetLatestVersionPath(string solutionName)
        {
            string versionBasePath = Path.Combine(CombineWithinBase(activeSolutionsBasePath, solutionName), versionPathName);
            if (!Directory.Exists(versionBasePath))
            {
                throw new Exception(string.Format("Version base directory for solution [{0}] does not exist.", solutionName));
            }
            IEnumerable<string> orderedFolders = Directory.GetDirectories(versionBasePath).OrderBy(name =>
            {
                return Int32.Parse(name.Replace(versionBasePath, string.Empty).Trim(Path.DirectorySeparatorChar));
            });
            string latestVersionPath = orderedFolders.LastOrDefault();
            if (latestVersionPath == null)
            {
                throw new Exception(string.Format("Cannot find the latest version for solution [{0}].", solutionName));
            }
            return latestVersionPath;
        }

        /// <summary>
        /// Gets the path to the solution file in the specified directory.
        /// </summary>
        /// <param name="directoryToSearch">The directory path to search in.</param>
        /// <returns>The full path to the solution file.</returns>
        private static string GetSolutionFilePath(string directoryToSearch)
        {
            string[] solutionFiles = Directory.GetFiles(directoryToSearch, "*.lsoz");
            // Exactly one .lsoz file must exist; zero or several throw.
            if (solutionFiles.Length != 1)
            {
                throw new Exception(string.Format("Invalid number of solutions found in directory [{0}].", directoryToSearch));
            }
            return solutionFiles[0];
        }

        /// <summary>
        /// Gets the path to the solution configuration file in the specified directory.
        /// </summary>
        /// <param name="directoryToSearch">The directory path to search in.</param>
        /// <returns>The full path to the solution configuration file.</returns>
        private static string GetSolutionSettingsFilePath(string directoryToSearch)
        {
            string[] solutionSettingsFiles = Directory.GetFiles(directoryToSearch, "*.config");
            if (solutionSettingsFiles.Length > 1)
            {
                throw new Exception(string.Format("Invalid number of solution configurations found in directory [{0}].", directoryToSearch));
            }
            // When no .config file exists, this returns the default server.config path, which may
            // not exist. Callers check File.Exists before copying it.
            if (solutionSettingsFiles.Length == 0)
            {
                return Path.Combine(directoryToSearch, solutionSettingsFileName);
            }
            return solutionSettingsFiles[0];
        }

        /// <summary>
        /// Creates the path to save a removed solution to.
        /// </summary>
        /// <param name="solutionName">The unique name of the solution being removed.</param>
        /// <returns>The full path to the removed solution.</returns>
        private static string CreateNextRemovedSolutionPath(string solutionName)
        {
            string removedSolutionPath;
            int i = 1;
            do
            {
                removedSolutionPath = CombineWithinBase(removedSolutionsBasePath, solutionName + "_" + i++);
            } while (Directory.Exists(removedSolutionPath));
            return removedSolutionPath;
        }

        /// <summary>
        /// Copies the specified solution file into the specified version path and updates the comments in the comments file in that folder.
        /// </summary>
        /// <param name="versionPath">The version path for this solution.</param>
        /// <param name="historyPath">The history path for this solution.</param>
        /// <param name="uploadedSolutionFileName">The name of the uploaded solution file.</param>
        /// <param name="uploadedSolutionFile">>A Stream representing the uploaded solution file.</param>
        /// <param name="user">The user who is performing the solution file upload.</param>
        /// <param name="versionComments">The comments for the specified version path.</param>
        /// <param name="solutionFilePath">The full path to the uploaded solution file.</param>
        private static void UpdateSolutionFile(string versionPath, string historyPath, string uploadedSolutionFileName, Stream uploadedSolutionFile,
            string user, ref VersionComments versionComments, out string solutionFilePath)
        {
            solutionFilePath = string.Empty;

            // Exit if we do not have a file to upload (this is probably a config file on its own).

            if (uploadedSolutionFile == null)
            {
                return;
            }

            // Copy the file to the version path.

            solutionFilePath = CombineWithinBase(versionPath, uploadedSolutionFileName);
            string historyFilePath = CombineWithinBase(historyPath, uploadedSolutionFileName);
            // The stream is rewound before each copy, because it is written twice and validation
            // may already have read it. It must therefore be seekable.
            uploadedSolutionFile.Position = 0;
            using (FileStream outFileStream = new FileStream(solutionFilePath, FileMode.Create))
            {
                uploadedSolutionFile.CopyTo(outFileStream);
                outFileStream.Flush();
                outFileStream.Close();
            }

            // Copy the file to the history path.

            uploadedSolutionFile.Position = 0;
            using (FileStream historyOutFileStream = new FileStream(historyFilePath, FileMode.Create))
            {
                uploadedSolutionFile.CopyTo(historyOutFileStream);
                historyOutFileStream.Flush();
                historyOutFileStream.Close();
            }

            // Update comments data for solution file.

            versionComments.SolutionFileData =
                VersionComments.FileUpdateData.Create(uploadedSolutionFileName, user, DateTime.Now);
        }

        /// <summary>
        /// Writes the specified information out to the history comments file.
        /// </summary>
        /// <param name="historyPath">The full path to the history path.</param>
        /// <param name="action">The action being performed to written to the history comments file.</param>
        /// <param name="user">The user performing the action to be written to the history comments file.</param>
        /// <param name="comments">Any comments that accompany the action being performed to be written to the history comments file.</param>
        /// <param name="versionComments">The comments relevant to the version of the action being performed.</param>
        /// <summary>
        /// Combines the specified base path and name, ensuring the result lies inside the base path.
        /// </summary>
        /// <param name="basePath">The base path.</param>
        /// <param name="name">The name to append to the base path.</param>
        /// <returns>The combined path.</returns>
        private static string CombineWithinBase(string basePath, string name)
        {
            string path = Path.Combine(basePath, name);
            string fullBasePath = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Resolves ".." and rooted names, and rejects any result outside the base folder. The
            // trailing separator stops "Active" from matching a sibling such as "ActiveX".
            if (!Path.GetFullPath(path).StartsWith(fullBasePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(string.Format("Invalid name [{0}].", name));
            }
            return path;
        }

        /// <summary>
        /// Writes one history entry; Date is the local server time when the call is made.
        /// </summary>
        private static void SaveHistoryComments(string historyPath, HistoryComments.ActionType action, string user, string comments, VersionComments versionComments)
        {
            new HistoryComments
                {
                    Action = action,
                    User = user,
                    Date = DateTime.Now,
                    Comments = comments,
                    Version = versionComments
                }.Save(historyPath);
        }
    }
}
