using System.Reflection;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Persistence.Converters;

namespace Lanmeno.Beltaro.Persistence.Helpers
{
    /// <summary>
    /// Registers the custom persistence types that a plugin or dependency assembly brings, so that
    /// solutions using its type references, type definitions and expressions can be saved and loaded.
    /// </summary>
    public static class PersistenceRegistrationHelper
    {
        public static void RegisterAdditionalPersistenceTypes(this Assembly assembly)
        {
            JsonITypeReferenceConverter.RegisterTypes(assembly);
            JsonITypeDefinitionConverter.RegisterTypes(assembly);
            JsonIExpressionConverter.RegisterTypes(assembly);
        }
    }
}
