/*
 * Wraps an immutable function description in private adapter classes so it can be handed out
 * through the plugin-facing function data interface. The constructor copies the scalar values and
 * rebuilds properties and execution paths as dictionaries, wrapping each entry in its own adapter.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.Extensions
{
    internal static class FunctionDataExtensions
    {

        public static IFunctionData ToFunctionData(this ImmutableFunctionData data)
        {
            return new FunctionData(data);
        }

        private class FunctionData : IFunctionData
        {
            public FunctionData(ImmutableFunctionData data)
            {
                // Properties are keyed by Id, and ToImmutableDictionary throws if two properties
                // share an Id.
                Properties = data.Properties.ToImmutableDictionary(p => p.Id, p => (IPropertyData)new PropertyData(p));
                // Execution paths are keyed by PluginId, which also becomes each adapter's Id, and
                // duplicate plugin ids throw in the same way.
                ExecutionPaths = data.ExecutionPaths.ToImmutableDictionary(ex => ex.PluginId, ex => (IExecutionPathData)new ExecutionPathData(ex));
                Result = data.Result;
                RuntimeCharacteristics = data.RuntimeCharacteristics;
                Version = data.Version;
            }

            public IReadOnlyDictionary<string, IPropertyData> Properties { get; }

            public IReadOnlyDictionary<string, IExecutionPathData> ExecutionPaths { get; }

            public ITypeReference Result { get; }

            public RuntimeCharacteristics RuntimeCharacteristics { get; }

            public string Version { get; }
        }

        private class PropertyData : IPropertyData
        {
            public PropertyData(ImmutablePropertyData data)
            {
                Id = data.Id;
                ValueUsage = data.ValueUsage;
                TypeReference = data.TypeReference;
                Value = data.Value;
            }
            public string Id { get; }
            /// <summary>
            /// Unlike the other members, usage, type and value have setters, so a wrapped property
            /// can be changed after it is built without altering the object it was copied from.
            /// </summary>
            public ValueUseOption ValueUsage { get; set; }
            public ITypeReference TypeReference { get; set; }
            public object Value { get; set; }
            /// <summary>
            /// When Value's runtime type fits T it is cast directly; otherwise, including when
            /// Value is null, it goes through Convert.ChangeType, so a stored int 5 requested as
            /// string yields "5" and a null requested as a reference type comes back null.
            /// </summary>
            public T GetValue<T>()
            {
                return Value == null || !typeof(T).IsAssignableFrom(Value.GetType())
                       ? (T)System.Convert.ChangeType(Value, typeof(T))
                       : (T)Value;
            }
        }

        private class ExecutionPathData : IExecutionPathData
        {
            public ExecutionPathData(ImmutableExecutionPathData data)
            {
                // Id takes the path's PluginId, the same value used as its dictionary key above.
                Id = data.PluginId;
                Name = data.Name;
                Result = data.Result;
                Order = data.Order;
                IterationHint = data.IterationHint;
                ConstitutesControlFlow = data.ConstitutesControlFlow;
            }

            public string Id { get; }

            public string Name { get; }

            public ITypeReference Result { get; }

            public int Order { get; }

            public IterationHint IterationHint { get; }

            public bool ConstitutesControlFlow { get; }
        }
    }
}
