/*
 * Copies the Id, FolderId and Name of each descriptor into a CustomType and returns them sorted by
 * Name with the default string comparer; equal names keep their input order, as OrderBy is stable.
 */
using System.Linq;
using Lanmeno.Beltaro.Runtime.Api.SolutionMetadata;
using Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Model;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Extensions
{
    internal static class CustomTypeExtension
    {
        internal static CustomType[] Create(CustomTypeDescriptor[] customTypes)
        {
            var allCustomTypes = customTypes.Select(customType => new CustomType()
            {
                Id = customType.Id,
                FolderId = customType.FolderId,
                Name = customType.Name
            }).OrderBy(customType => customType.Name)
                .ToArray();
            return allCustomTypes;
        }
    }
}
