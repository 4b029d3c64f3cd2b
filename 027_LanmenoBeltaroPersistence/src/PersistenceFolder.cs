using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Provides access to a persistence staging folder where a solution can be staged as an intermediary storage, before being commited.
    /// </summary>
    internal sealed class PersistenceFolder
    {
        private readonly DirectoryInfo solutionFolder;
        private readonly DirectoryInfo stagingFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="PersistenceFolder"/> class with a specified solution folder path.
        /// The persistence folder is stored in the hidden staging folder we create at the base of the solution folder.
        /// </summary>
        /// <param name="solutionFolderPath">Path of the solution folder.</param>
        public PersistenceFolder(string solutionFolderPath)
        {
            solutionFolder = new(solutionFolderPath);
            // Staging sits inside the solution folder, and its leading-dot name is not a BELTARO
            // extension, so GetSolutionFiles never enumerates it.
            stagingFolder = new(Path.Combine(solutionFolder.FullName, ".staging"));
        }

        /// <summary>
        /// The path where the intermediary content of a solution is staged prior to committing.
        /// </summary>
        public string StagingFolderPath => stagingFolder.FullName;

        /// <summary>
        /// Prepares the staging folder assuring it exists and is empty for writing.
        /// </summary>
        public void Prepare()
        {
            if (!solutionFolder.Exists)
            {
                solutionFolder.Create();
            }
            if (stagingFolder.Exists)
            {
                // Anything left over from an earlier, uncommitted save is discarded so that the
                // staging folder holds only this save.
                stagingFolder.Delete(true);
            }
            stagingFolder.Create();
            // Hidden is combined with Directory so the folder flag is kept when the attributes are
            // replaced.
            stagingFolder.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
        }

        /// <summary>
        /// Takes the solution we have staged and moves it to its definitive path.
        /// </summary>
        public void CommitStagedSolution()
        {
            // Existing BELTARO files are deleted before copying, so items removed from the solution
            // do not survive; non-BELTARO files are kept.
            RemoveBeltaroFiles(solutionFolder.GetSolutionFiles());
            var fileCopier = new FileCopier(stagingFolder, solutionFolder);
            foreach (var stagedFile in stagingFolder.GetFiles("*", SearchOption.AllDirectories))
            {
                fileCopier.Copy(stagedFile);
            }
            // The staging folder is deleted only after every file has been copied; a failure
            // partway leaves it in place for the next Prepare to clear.
            stagingFolder.Delete(true);
        }

        /// <summary>
        /// Removes from the solution folder all files in the BELTARO format and any subfolders that are left empty.
        /// </summary>
        /// <param name="files">The files to remove.</param>
        private void RemoveBeltaroFiles(IEnumerable<FileInfo> files)
        {
            static bool AreEqual(DirectoryInfo folder1, DirectoryInfo folder2)
                => folder1.FullName.Equals(folder2.FullName, System.StringComparison.InvariantCultureIgnoreCase);
            static bool IsFolderEmpty(DirectoryInfo folder)
                => !folder.EnumerateDirectories().Any() && !folder.EnumerateFiles().Any();
            // The list is materialized first because deleting files and folders while the
            // directory enumeration is still running would disturb it.
            foreach (var file in files.ToArray())
            {
                file.Delete();
                // Walks upward and deletes each empty ancestor, stopping at the solution folder
                // itself; the comparison ignores case.
                for (var directory = file.Directory; !AreEqual(directory!, solutionFolder) && IsFolderEmpty(directory!); directory = directory!.Parent)
                {
                    directory!.Delete();
                }
            }
        }
    }
}
