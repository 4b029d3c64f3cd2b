using System.Linq;
using Lanmeno.Beltaro.Runtime.SDK;
using Lanmeno.Beltaro.SolutionHost.Interfaces;

namespace Lanmeno.Beltaro.SolutionHost.API.Helpers
{
    /// <summary>
    /// Helper class to convert between arrays of folder descriptors and remote folders.
    /// </summary>
    internal static class RemoteFolderHelper
    {
        /// <summary>
        /// Create an array of RemoteFolder instances from an array of FolderDescriptor instances.
        /// </summary>
        /// <param name="folders">Folder descriptors to convert</param>
        /// <returns>Returns an array of equivalent remote folders, sorted alphabetically</returns>
        internal static RemoteFolder[] Create(FolderDescriptor[] folders)
        {
            // Only the ID, parent FolderID and Name are carried over, and the output is ordered by
            // Name.
            return folders.Select(folder => new RemoteFolder()
            {
                ID = folder.ID,
                FolderID = folder.FolderID,
                Name = folder.Name
            }).OrderBy(folder => folder.Name).ToArray();
        }
    }
}
