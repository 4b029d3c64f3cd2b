/*
 * Converts the plugin-facing data interfaces for functions, services, events and their parts into
 * immutable snapshots. Each composite converter maps the values of its dictionaries through the
 * finer-grained converters, so the dictionary keys are dropped and only the ids held by the values
 * remain. Service functions also need a type factory, because their parameter list is reshaped
 * into one generated type.
 */
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.Extensions
{
    internal static class ImmutableExtensions
    {
        public static ImmutableExecutionPathData ToImmutableExecutionPathData(this IExecutionPathData data)
        {
            return new ImmutableExecutionPathData(
                data.Id,
                data.Name,
                data.Result,
                data.Order,
                data.IterationHint,
                data.ConstitutesControlFlow);
        }

        public static ImmutablePropertyData ToImmutablePropertyData(this IPropertyData data)
        {
            return new ImmutablePropertyData(
                data.Id,
                data.Value,
                data.ValueUsage,
                data.TypeReference);
        }

        public static ImmutableFunctionData ToImmutableFunctionData(this IFunctionData data)
        {
            return new ImmutableFunctionData(
                data.Properties.Values.Select(ToImmutablePropertyData),
                data.ExecutionPaths.Values.Select(ToImmutableExecutionPathData),
                data.Result,
                data.RuntimeCharacteristics,
                data.Version);
        }

        public static ImmutableServiceData ToImmutableServiceData(this IServiceData data, ITypeReferenceFactory typeFactory)
        {
            // The type factory is passed down only for service functions, whose parameters become
            // a generated type.
            return new ImmutableServiceData(
                data.Properties.Values.Select(ToImmutablePropertyData),
                data.Events.Values.Select(ToImmutableEventData),
                data.ServiceFunctions.Values.Select(f => f.ToImmutableServiceFunctionData(typeFactory)),
                data.Version);
        }

        public static ImmutableEventData ToImmutableEventData(this IEventData data)
        {
            // Each event parameter is reduced to its name and type reference.
            return new ImmutableEventData(
                data.Id,
                data.Name,
                data.Parameters.Values.Select(ToImmutableEventParameterData),
                data.Result);
        }

        public static ImmutableEventParameterData ToImmutableEventParameterData(this IEventParameterData data)
        {
            return new ImmutableEventParameterData(
                data.Name,
                data.TypeReference);
        }

        /// <summary>
        /// Folds all parameters into one generated type with a read-write property per parameter
        /// built from its Id, Name and type, so the immutable function carries a single parameter
        /// type; with no parameters it carries null instead of an empty type.
        /// </summary>
        public static ImmutableServiceFunctionData ToImmutableServiceFunctionData(this IServiceFunctionData data, ITypeReferenceFactory typeFactory)
        {
            var parameterTypeReference = data.Parameters.Any()
                ? typeFactory.CreateGenerated(
                    data.Parameters.Values
                        .Select(p => typeFactory.CreateTypeProperty(
                            new TypePropertyDetail(
                                p.Id,
                                p.Name,
                                p.TypeReference,
                                AccessType.ReadWrite)))
                            .ToArray())
                : null;
            // Id, name and result are copied unchanged; only the parameters are reshaped.
            return new ImmutableServiceFunctionData(
                data.Id,
                data.Name,
                parameterTypeReference,
                data.Result);
        }
    }
}
