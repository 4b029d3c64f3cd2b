/*
 * Keeps parameter values per process id and rebuilds a full set against a parameter type on
 * request. GetValues walks the type's current properties and keeps a stored value only if it still
 * converts to that property's type; otherwise it uses a default. Stored entries for properties the
 * type no longer has are therefore dropped from the result.
 */
using System.Collections.Immutable;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Domain.Extensions;

namespace Lanmeno.IxnoTo.Api.Debug
{
    public sealed class InputParameterValuesCache
    {
        /// <summary>
        /// This is a plain Dictionary with no locking, and SetValues replaces a process's entry
        /// wholesale.
        /// </summary>
        private readonly Dictionary<string, IReadOnlyDictionary<string, object?>> parameterValuesMap = new();

        public void Clear() => parameterValuesMap.Clear();

        public IReadOnlyDictionary<string, object?> GetValues(string processId, ITypeReference parametersType)
        {
            // An unknown process id yields an empty map, so every property falls back to its
            // default.
            var parameterValues = parameterValuesMap.GetValueOrDefault(processId) ?? ImmutableDictionary<string, object?>.Empty;

            return parametersType.GetProperties().ToImmutableDictionary(p => p.Id, typeProperty =>
            {
                if (!parameterValues.TryGetValue(typeProperty.Id, out var value))
                    return GetDefaultValue(typeProperty.TypeReference);

                try
                {
                    // Check that the assigned value can be converted if required.
                    // If not, revert to the default value.
                    // This can happen when the type of a parameter changes.
                    typeProperty.TypeReference.ConvertValueToType(typeProperty.Name, value);
                    // The original stored value is returned, and the conversion result is only
                    // used as a check.
                    return value;
                }
                catch
                {
                    return GetDefaultValue(typeProperty.TypeReference);
                }
            });
        }

        public void SetValues(string processId, IEnumerable<(string ParameterId, object? Value)> parameterValues) =>
            parameterValuesMap[processId] = parameterValues.ToImmutableDictionary(p => p.ParameterId, p => p.Value);

        /// <summary>
        /// DateTime parameters default to the current time instead of the type's own default.
        /// </summary>
        static object? GetDefaultValue(ITypeReference typeReference) =>
            typeReference.GetUnderlyingType() == typeof(DateTime)
                ? DateTime.Now
                : typeReference.GetDefaultValue();
    }
}
