using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The stored data of a function: what its provider's designer gave, in a form that does not
    /// change and that loads without the provider.
    /// </summary>
    public class ImmutableFunctionData : IFunctionData
    {
        public ImmutableFunctionData(IEnumerable<ImmutablePropertyData> properties, IEnumerable<ImmutableExecutionPathData> executionPaths, ITypeReference output, string version)
        {
            Properties = (properties ?? Enumerable.Empty<ImmutablePropertyData>()).ToImmutableList();
            ExecutionPaths = (executionPaths ?? Enumerable.Empty<ImmutableExecutionPathData>()).ToImmutableList();
            Output = output;
            Version = version;
        }

        /// <summary>
        /// Copies the given data, or returns it if it already is stored data.
        /// </summary>
        public static ImmutableFunctionData From(IFunctionData data)
        {
            return data as ImmutableFunctionData ?? new ImmutableFunctionData(data.Properties.Values.Select(p => ImmutablePropertyData.From(p)),
                   data.ExecutionPaths.Values.Select(e => ImmutableExecutionPathData.From(e)),
                   data.Output, data.Version);
        }

        public IEnumerable<ImmutablePropertyData> Properties { get; }

        public IEnumerable<ImmutableExecutionPathData> ExecutionPaths { get; }

        public ITypeReference Output { get; }

        public string Version { get; }

        IReadOnlyDictionary<string, IPropertyData> IFunctionData.Properties => Properties.ToDictionary(p => p.Id, p => (IPropertyData)p);

        IReadOnlyDictionary<string, IExecutionPathData> IFunctionData.ExecutionPaths => ExecutionPaths.ToDictionary(e => e.Key, e => (IExecutionPathData)e);
    }
}
