using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Interfaces.Plugin.Types
{
    /// <summary>
    /// A reference to a type a property, path or result can hold: a compiled .NET type, a list of another type, or a type
    /// generated from properties (custom types).
    /// </summary>
    public interface ITypeReference : IEquatable<ITypeReference>
    {
        string Id { get; }

        string Name { get; }

        bool IsResource { get; }

        bool IsCompiled { get; }

        bool IsEnumerable { get; }

        bool IsList { get; }

        bool IsGenerated { get; }

        bool IsGenericType { get; }

        bool IsValid { get; }

        ITypeReference GetEnumerableContentType();

        ITypeReference GetGenericTypeDefinition();

        ITypeReference GetGenericArgument();

        ITypeReference MakeGeneric(ITypeReference typeArgument);

        Type GetUnderlyingType();

        IEnumerable<ITypeProperty> GetProperties();

        ITypeProperty GetProperty(string name);
    }
}
