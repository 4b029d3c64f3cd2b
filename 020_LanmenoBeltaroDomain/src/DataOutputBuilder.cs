/*
 * Collects the references a domain item can use by walking up its parent chain. The constructor
 * gathers them nearest-first: the item's own result when requested and it is a Function, then the
 * results of functions before it in its container, then the matching output of each ancestor.
 * GetDataInScope reverses the list so the outermost scope comes first.
 */
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain.Extensions;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Builds a collection of outputs that can be referenced from within the specified domain item.
    /// </summary>
    internal class DataOutputBuilder
    {
        private IEnumerable<IReference> output = Enumerable.Empty<IReference>();

        /// <summary>
        /// An item with no parent yields nothing, not even its own result. For F3 placed after F1
        /// and F2 in a path, the list builds as F2, F1, path result, process parameters, solution
        /// result.
        /// </summary>
        private DataOutputBuilder(DomainItem target, bool includeTarget = false)
        {
            if (target.Parent != null)
            {
                if (target is Function)
                {
                    if (includeTarget)
                    {
                        output = Yield((target as Function).GetResult());
                    }
                    AddSeniorSiblingData(target as Function);
                }
                target.VisitParents(AddOutput);
            }
        }

        public static IEnumerable<IReference> GetDataInScope(DomainItem target, bool includeTarget = false)
        {
            return new DataOutputBuilder(target, includeTarget).output.Reverse();
        }

        private void AddSeniorSiblingData(Function function)
        {
            if (!((function.Parent as FunctionContainer) is FunctionContainer functionContainer))
            {
                return;
            }

            // Walks backwards from the slot before the function, so closer preceding functions
            // come first; a function not found gives an IndexOf of -1 and no iterations.
            for (int i = functionContainer.Functions.IndexOf(function) - 1; i >= 0; i--)
            {
                output = output.Concat(Yield(functionContainer.Functions[i].GetResult()));
            }
        }

        private void AddOutput(DomainItem item)
        {
            if (item is Function function) // The use of pattern matching is okay here because this is internal code.
            {
                AddSeniorSiblingData(function);
            }
            else if (item is ExecutionPath executionPath)
            {
                output = output.Concat(Yield(executionPath.GetResult()));
            }
            else if (item is ProcessBase process)
            {
                output = output.Concat(Yield(process.GetParameters()));
            }
            else if (item is Solution solution)
            {
                output = output.Concat(Yield(solution.GetResult()));
            }
        }

        /// <summary>
        /// Drops null references so missing results or parameters add no entries.
        /// </summary>
        private static IEnumerable<IReference> Yield(IReference item)
        {
            if (item != null)
            {
                yield return item;
            }
        }
    }
}
