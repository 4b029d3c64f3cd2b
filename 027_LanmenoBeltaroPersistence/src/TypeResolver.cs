/*
 * Creates function and service provider instances from assembly-qualified type names, with an
 * optional callback that can supply another name. Each Create first tries Type.GetType on the
 * given name and, only if that finds nothing, asks the callback for another name and tries once
 * more. The type found is built with the extra arguments when given, and the result must implement
 * the requested provider interface or an exception is thrown.
 */
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using IServiceProvider = Lanmeno.Beltaro.Interfaces.Plugin.ServiceProvider.IServiceProvider;

namespace Lanmeno.Beltaro.Persistence;

internal class TypeResolver : ITypeResolver, IFunctionProviderResolver, IServiceProviderResolver
{
    /// <summary>
    /// May be null, in which case TryGetResolvedTypeName returns false with an empty name.
    /// </summary>
    private readonly TryResolveTypeHandler tryResolveType;

    public TypeResolver(TryResolveTypeHandler tryResolveType)
    {
        this.tryResolveType = tryResolveType;
    }

    public bool TryGetResolvedTypeName(string typeName, out string resolvedTypeName)
    {
        if (tryResolveType != null)
        {
            return tryResolveType(typeName, out resolvedTypeName);
        }

        resolvedTypeName = string.Empty;
        return false;
    }

    IFunctionProvider IFunctionProviderResolver.Create(string typeAssemblyQualifiedName, object[] additionalParameters)
    {
        var parameters = additionalParameters;

        var type = Type.GetType(typeAssemblyQualifiedName);

        // The callback is asked only when the direct lookup fails, so a loadable name is never
        // replaced.
        if (type == null && TryGetResolvedTypeName(typeAssemblyQualifiedName, out var resolvedTypeName))
        {
            typeAssemblyQualifiedName = resolvedTypeName;
            type = Type.GetType(typeAssemblyQualifiedName);
        }

        if (type == null)
        {
            throw new Exception($"Cannot create an instance of type {typeAssemblyQualifiedName}.");
        }

        // A null argument array selects the parameterless constructor; otherwise the constructor
        // is matched to the argument types.
        object obj = parameters != null
            ? Activator.CreateInstance(type, parameters)
            : Activator.CreateInstance(type);

        if (obj is not IFunctionProvider functionProvider)
        {
            throw new Exception($"The provided type [{type.Name}] is not a function provider type.");
        }

        return functionProvider;
    }

    IServiceProvider IServiceProviderResolver.Create(string typeAssemblyQualifiedName, object[] additionalParameters)
    {
        var parameters = additionalParameters;

        var type = Type.GetType(typeAssemblyQualifiedName);

        // Same two-step lookup as the function provider path.
        if (type == null && TryGetResolvedTypeName(typeAssemblyQualifiedName, out var resolvedTypeName))
        {
            typeAssemblyQualifiedName = resolvedTypeName;
            type = Type.GetType(typeAssemblyQualifiedName);
        }

        if (type == null)
        {
            throw new Exception($"Cannot create an instance of type {typeAssemblyQualifiedName}.");
        }

        object obj = parameters != null
            ? Activator.CreateInstance(type, parameters)
            : Activator.CreateInstance(type);

        if (obj is not IServiceProvider serviceProvider)
        {
            throw new Exception($"The provided type [{type.Name}] is not a service provider type.");
        }

        return serviceProvider;
    }
}
