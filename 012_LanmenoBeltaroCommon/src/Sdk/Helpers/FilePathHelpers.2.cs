namespace Lanmeno.Beltaro.Common.SDK.Helpers
{
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Helpers for working with file paths.
    /// </summary>
    public static class FilePathHelpers
    {
        /// <summary>
        /// The starting folder counts as the first of these levels.
        /// </summary>
        private const int levelsToSearch = 8;

        /// <summary>
        /// Finds a local file by first searching the local directory, and then each parent directory up to a certain depth.
        /// </summary>
        /// <param name="fileName">The file name to search for</param>
        /// <returns>The full path of the file, or null if it could not be found</returns>
        public static string FindLocalFile(string fileName)
        {
            // Try starting at the assembly directory
            var assembly = Assembly.GetCallingAssembly();

            // Location is empty for assemblies loaded from bytes, so that search is skipped.
            if (!string.IsNullOrEmpty(assembly.Location))
            {
                var initialPath = Path.GetDirectoryName(assembly.Location);
                var result = FindLocalFile(fileName, initialPath);
                if (result != null)
                {
                    return result;
                }
            }

            // Failing that, start at the current directory
            return FindLocalFile(fileName, Directory.GetCurrentDirectory());
        }

        private static string FindLocalFile(string fileName, string directoryPath)
        {
            // Stops early at the root, where GetDirectoryName returns null.
            for (int i = 0; i < levelsToSearch && !string.IsNullOrEmpty(directoryPath); i++, directoryPath = Path.GetDirectoryName(directoryPath))
            {
                var filePath = Path.Combine(directoryPath, fileName);
                if (File.Exists(filePath))
                {
                    return filePath;
                }
            }

            return null;
        }
    }
}
