/*
 * Turns an assembly-qualified type name into a function or service provider. It loads the type
 * with Type.GetType and builds it through Activator.CreateInstance with the given arguments. Both
 * interface methods share one private creator and differ only in the provider type they demand.
 */
using System;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Creates providers from type names that load as they are.
    /// </summary>
    internal class DefaultProviderResolver : IFunctionProviderResolver, IServiceProviderResolver
    {
        public static DefaultProviderResolver Instance { get; } = new DefaultProviderResolver();

        FunctionProvider IFunctionProviderResolver.Create(string typeAssemblyQualifiedName, object[] additionalParameters)
        {
            // A created object of another type casts to null here and so raises this exception.
            return Create(typeAssemblyQualifiedName, additionalParameters) as FunctionProvider
                ?? throw new Exception($"[{typeAssemblyQualifiedName}] is not a function provider type.");
        }

        ServiceProvider IServiceProviderResolver.Create(string typeAssemblyQualifiedName, object[] additionalParameters)
        {
            return Create(typeAssemblyQualifiedName, additionalParameters) as ServiceProvider
                ?? throw new Exception($"[{typeAssemblyQualifiedName}] is not a service provider type.");
        }

        private static object Create(string typeAssemblyQualifiedName, object[] additionalParameters)
        {
            var type = Type.GetType(typeAssemblyQualifiedName) ?? throw new Exception($"Cannot load type [{typeAssemblyQualifiedName}].");
            // Null additional parameters select the parameterless constructor.
            return Activator.CreateInstance(type, additionalParameters ?? Array.Empty<object>());
        }
    }
}
