/*
 * Builds the data items that represent the outputs of solutions, processes, functions and
 * execution paths, returning null where the source has nothing to expose. The solution's settings
 * item is read-only, and every other item is read-write.
 */
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.Extensions
{
    internal static class OutputExtensions
    {
        internal static IReference GetResult(this Solution solution)
        {
            // The settings resource id serves as both the item's id and its name.
            return new DataItem(ResourceIds.Settings, ResourceIds.Settings, solution.Settings.ToTypeReference(), null, AccessType.Read, true);
        }

        internal static IReference GetParameters(this ProcessBase process)
        {
            return process.Parameters == null ? null :
                new DataItem(
                    process.ParametersId,
                    ResourceIds.Parameters,
                    process.Parameters,
                    null,
                    AccessType.ReadWrite,
                    true);
        }

        internal static IReference GetResult(this Function function)
        {
            return function.Result == null ? null : new DataItem(function.Id, function.Name, function.Result, null, AccessType.ReadWrite, true);
        }

        internal static IReference GetResult(this ExecutionPath executionPath)
        {
            if (executionPath.Result != null)
            {
                // An enumerable result is exposed by its content type, so a path returning a list
                // yields one element's type, and a null content type yields no item; the name
                // joins parent and path names, e.g. "Loop.Item".
                var dataType = executionPath.Result.IsEnumerable ? executionPath.Result.GetEnumerableContentType() : executionPath.Result;
                if (dataType != null)
                    return new DataItem(executionPath.Id, executionPath.Parent.Name + "." + executionPath.Name, dataType, null, AccessType.ReadWrite, true);
            }
            return null;
        }
    }
}
