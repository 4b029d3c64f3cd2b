using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// The stored data of an execution path of a function.
    /// </summary>
    public class ImmutableExecutionPathData : IExecutionPathData
    {
        public ImmutableExecutionPathData(string key, string name, ITypeReference output, IterationHint iterationHint)
        {
            Key = key;
            Name = name;
            Output = output;
            IterationHint = iterationHint;
        }

        /// <summary>
        /// Copies the given data, or returns it if it already is stored data.
        /// </summary>
        public static ImmutableExecutionPathData From(IExecutionPathData data)
        {
            return data as ImmutableExecutionPathData ?? new ImmutableExecutionPathData(data.Key, data.Name, data.Output, data.IterationHint);
        }

        public string Key { get; }

        public string Name { get; }

        public ITypeReference Output { get; }

        public IterationHint IterationHint { get; }
    }
}
