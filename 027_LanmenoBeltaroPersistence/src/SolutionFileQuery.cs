using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lanmeno.Beltaro.Persistence
{
    internal static class SolutionFileQuery
    {
        /// <summary>
        /// Gets all files in a solution that have a BELTARO file extension.
        /// </summary>
        /// <param name="solutionFolder">The directory of the solution.</param>
        /// <returns>All BELTARO files in the solution folder.</returns>
        public static IEnumerable<FileInfo> GetSolutionFiles(this DirectoryInfo solutionFolder)
        {
            return
            (
                from f in solutionFolder.EnumerateDirectories()
                where Names.IsBeltaroExtension(f.Extension)
                from file in f.GetSolutionFiles()
                select file
            )
            .Concat
            (
                from f in solutionFolder.EnumerateFiles()
                where Names.IsBeltaroExtension(f.Extension)
                select f
            );
        }
    }
}
