/*
 * Maps custom type descriptors to API model objects that carry Id, FolderId and Name. The
 * resulting array is sorted by Name.
 */
using System.Linq;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.SolutionHost.Api.Model;

namespace Lanmeno.Beltaro.SolutionHost.Api.Helpers
{
    internal static class CustomTypeHelper
    {
        internal static CustomType[] Create(CustomTypeDescriptor[] customTypes)
        {
            return customTypes
                .Select(customType => new CustomType
                {
                    Id = customType.Id,
                    FolderId = customType.FolderId,
                    Name = customType.Name
                })
                .OrderBy(customType => customType.Name)
                .ToArray();
        }
    }
}
