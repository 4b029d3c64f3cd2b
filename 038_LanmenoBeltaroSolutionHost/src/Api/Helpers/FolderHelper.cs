/*
 * Maps folder descriptors to API Folder objects that carry Id, parent FolderId and Name. The
 * resulting array is ordered by Name.
 */
using System.Linq;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.SolutionHost.Api.Model;

namespace Lanmeno.Beltaro.SolutionHost.Api.Helpers
{
    internal static class FolderHelper
    {
        internal static Folder[] Create(FolderDescriptor[] folders)
        {
            return folders
                .Select(folder => new Folder
                {
                    Id = folder.Id,
                    FolderId = folder.FolderId,
                    Name = folder.Name
                })
                .OrderBy(folder => folder.Name)
                .ToArray();
        }
    }
}
