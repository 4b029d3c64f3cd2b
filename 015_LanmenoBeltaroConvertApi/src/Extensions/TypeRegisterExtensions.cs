/*
 * Lets a caller pass a CLR type where TypeRegister takes a type reference: each overload first
 * wraps the type with CreateCompiled, then hands it to the TypeRegister method of the same name.
 */
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Convert.Api.Extensions;

/// <summary>
/// Reshapes the compiled result types of plugin functions into generated types.
/// </summary>
internal static class TypeRegisterExtensions
{
    /// <summary>
    /// The type-reference overload does the work, so it alone decides how the property names are
    /// matched.
    /// </summary>
    public static ITypeReference CreateGeneratedExcludingProperties(this TypeRegister typeRegister, Type type, IEnumerable<string> propertyNames)
        => typeRegister.CreateGeneratedExcludingProperties(typeRegister.CreateCompiled(type), propertyNames);

    /// <summary>
    /// Only the compiled form of the type changes; the name and replacement type pass through as
    /// given.
    /// </summary>
    public static ITypeReference CreateGeneratedReplacingProperty(this TypeRegister typeRegister, Type type, string propertyName, ITypeReference propertyType)
        => typeRegister.CreateGeneratedReplacingProperty(typeRegister.CreateCompiled(type), propertyName, propertyType);
}
