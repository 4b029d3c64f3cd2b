/*
 * Creates the type references plugins work with: compiled .NET types, lists of another reference
 * and generated types, along with the properties and builders that make them up.
 */
using System;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Interfaces.Plugin.Types
{
    /// <summary>
    /// Creates type references and type properties.
    /// </summary>
    public interface ITypeReferenceFactory
    {
        ITypeReference CreateCompiled(Type type);

        ITypeReference CreateList(ITypeReference enumerableType);

        /// <summary>
        /// Being params, it takes the properties one by one or as a single array.
        /// </summary>
        ITypeReference CreateGenerated(params ITypeProperty[] properties);

        ITypeProperty CreateTypeProperty(TypePropertyDetail detail);

        ITypeReferenceBuilder CreateBuilder();
    }
}
