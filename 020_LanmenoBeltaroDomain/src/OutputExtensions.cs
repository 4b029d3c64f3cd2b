using Lanmeno.Beltaro.Plugin.Common;
using System.Collections.Generic;
using System.Linq;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Helper methods that calculate what output a component (process/operation/solution) can provide.
    /// </summary>
    internal static class OutputExtensions
    {
        /// <summary>
        /// Returns the settings node description if the solution has any settings.
        /// </summary>
        internal static IReference GetOutput(this Solution solution, bool allowEmpty = true)
        {
            //if solution has no settings, the setting node shouldnt appear
            if (!solution.Settings.Any() && !allowEmpty)
                return null;

            // When allowEmpty is true, a solution without settings still yields a node, backed by
            // a type built from an empty settings set.
            return new DataItem("$.Settings", "$.Settings", solution.Settings.ToTypeReference(), "", "", AccessType.R, true);
        }

        /// <summary>
        /// Returns a description of the process's inputs and outputs.
        /// </summary>
        internal static IEnumerable<IReference> GetOutput(this ProcessBase process)
        {
            // A side with no properties is left out, so a process with neither input nor output
            // yields an empty sequence.
            if (process.Output.Properties.Any()) {
                // The Output node is keyed by the output type's Id, not the process's, and it
                // comes before Input.
                yield return new DataItem(process.Output.Id, "$.Output", process.Output.ToTypeReference(), "", "", AccessType.R | AccessType.W, true);
            }
            if (process.Input.Properties.Any()) {
                yield return new DataItem(process.Input.Id, "$.Input", process.Input.ToTypeReference(), "", "", AccessType.R | AccessType.W, true);
            }
        }

        /// <summary>
        /// Returns a description of the function's output.
        /// </summary>
        internal static IReference GetOutput(this Function function)
        {
            // A function without output exposes no data node, so callers have to handle null.
            if (function.Output == null)
                return null;

            return new DataItem(function.Id, function.Name, function.Output, "", "", AccessType.R | AccessType.W, true);
        }

        /// <summary>
        /// Returns a description of the execution path's output subtree.
        /// </summary>
        internal static IReference GetOutput(this ExecutionPath executionPath)
        {
            if (executionPath.Output != null) {
                // For an enumerable output the node describes one item, not the whole collection,
                // because the path runs once per element.
                ITypeReference itemType = executionPath.Output.IsEnumerable
                    ? executionPath.Output.GetEnumerableContentType()
                    : executionPath.Output;

                // An enumerable whose content type can't be resolved gives no node, and neither
                // does a missing output.
                if (itemType != null)
                    return new DataItem(executionPath.Id, executionPath.Parent.Name + "." + executionPath.Name, itemType, "", "", AccessType.R | AccessType.W, true);
            }

            return null;
        }
    }
}
