using System.IO;

namespace Lanmeno.Beltaro.Persistence
{
    /// <summary>
    /// Copies files from one folder to another, maintaining relative paths.
    /// </summary>
    internal sealed class FileCopier
    {
        private readonly DirectoryInfo sourceFolder;
        private readonly DirectoryInfo destinationFolder;

        public FileCopier(DirectoryInfo sourceFolder, DirectoryInfo destinationFolder)
        {
            this.sourceFolder = sourceFolder;
            this.destinationFolder = destinationFolder;
        }

        /// <summary>
        /// Copies a source file to its destination path with the same relative path to the destination folder
        /// as that file has to the source folder, creating intermediate directories as necessary.
        /// </summary>
        /// <param name="sourceFile">A file in the source folder.</param>
        public void Copy(FileInfo sourceFile)
        {
            // Assumes sourceFile lies under sourceFolder; otherwise the relative path starts with
            // ".." and the copy lands outside the destination folder.
            var relativePath = Path.GetRelativePath(sourceFolder.FullName, sourceFile.FullName);
            var destinationFile = new FileInfo(Path.Combine(destinationFolder.FullName, relativePath));
            // Create does nothing when the directory already exists, so sibling files can share a
            // parent.
            destinationFile.Directory!.Create();
            // CopyTo without overwrite throws if the destination file already exists, so the
            // destination must not already hold a file at that relative path.
            sourceFile.CopyTo(destinationFile.FullName);
        }
    }
}
