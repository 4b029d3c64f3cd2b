using System.IO;
using System.Reflection;

namespace Lanmeno.Beltaro.Common.Sdk.Helpers
{
    /// <summary>
    /// Contains helper methods to do with finding a file that exists within the current path.
    /// </summary>
    public static class FilePathHelpers
    {
        /// <summary>
        /// The start directory counts as one of these levels, so at most seven parents above it are
        /// searched.
        /// </summary>
        private const int levelsToSearch = 8;

        /// <summary>
        /// Finds a file by the given name that exists within the current path.
        /// </summary>
        public static string FindLocalFile(string fileName)
        {
            // GetCallingAssembly is the assembly that called this method; Location is empty for
            // assemblies loaded from bytes or single-file bundles, hence the fallback to the
            // current directory.
            var executingAssemblyPath = Assembly.GetCallingAssembly().Location;

            if (!string.IsNullOrEmpty(executingAssemblyPath))
            {
                var filePath = FindLocalFile(fileName, Path.GetDirectoryName(executingAssemblyPath));
                if (filePath != null) { return filePath; }
            }
            
            return FindLocalFile(fileName, Directory.GetCurrentDirectory());
        }

        /// <summary>
        /// Checks directoryPath and its parents in turn and returns the first match, or null; the
        /// loop stops early at the root, where GetDirectoryName returns null.
        /// </summary>
        private static string FindLocalFile(string fileName, string directoryPath)
        {
            for (int level = 0; level < levelsToSearch && !string.IsNullOrEmpty(directoryPath); level++)
            {
                var filePath = Path.Combine(directoryPath, fileName);

                if (File.Exists(filePath))
                {
                    return filePath;
                }

                directoryPath = Path.GetDirectoryName(directoryPath);
            }

            return null;
        }
    }
}
