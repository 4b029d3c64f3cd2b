using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Finds the data that can be referenced from an item: the settings, the input and output of
    /// the process (or service event) it is in, the outputs of the functions before it in each
    /// list of functions it is in, and the outputs of the execution paths it is on.
    /// </summary>
    internal static class DataScope
    {
        public static IEnumerable<IReference> Of(DomainItem item, bool includeItem)
        {
            var references = new List<IReference>();
            var solution = item.GetSolution();
            if (solution != null)
                references.Add(new DataItem("$.Settings", "$.Settings", solution.Settings.ToTypeReference(), AccessType.Read));

            if (includeItem && item is Function self && self.Output != null)
                references.Add(new DataItem(self.Id, self.Name, self.Output, AccessType.ReadWrite));

            var inner = new List<IReference>();
            for (DomainItem child = item, parent = item.Parent; parent != null; child = parent, parent = parent.Parent)
            {
                if (parent is FunctionContainer container && child is Function function)
                    inner.InsertRange(0, container.Functions.TakeWhile(f => f != function).Where(f => f.Output != null)
                        .Select(f => new DataItem(f.Id, f.Name, f.Output, AccessType.ReadWrite)));

                if (parent is ExecutionPath path && path.Output != null && path.Parent != null)
                {
                    var output = path.Output.IsEnumerable ? path.Output.GetEnumerableContentType() : path.Output;
                    if (output != null)
                        inner.Insert(0, new DataItem(path.Id, path.Parent.Name + "." + path.Name, output, AccessType.ReadWrite));
                }

                if (parent is ProcessBase process)
                {
                    inner.Insert(0, new DataItem(process.Input.Id, "$.Input", process.Input.ToTypeReference(), AccessType.ReadWrite));
                    inner.Insert(0, new DataItem(process.Output.Id, "$.Output", process.Output.ToTypeReference(), AccessType.ReadWrite));
                }
            }

            return references.Concat(inner);
        }
    }
}
