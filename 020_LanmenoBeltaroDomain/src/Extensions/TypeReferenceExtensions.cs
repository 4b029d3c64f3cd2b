using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Common.SDK.Extensions;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain.Extensions
{
    /// <summary>
    /// Extension methods for type references.
    /// </summary>
    public static class TypeReferenceExtensions
    {
        /// <summary>
        /// Wraps the type in the given number of list layers, e.g. 2 gives a list of lists of it.
        /// </summary>
        public static ITypeReference CreateEnumerable(this ITypeReference typeReference, int depth)
        {
            var typeReferenceFactory = Resolver.Get<ITypeReferenceFactory>();
            for (var i = 0; i < depth; i++)
            {
                typeReference = typeReferenceFactory.CreateList(typeReference);
            }
            return typeReference;
        }

        /// <summary>
        /// Whether the type is made of properties defined for it alone, such as process parameters
        /// entered one by one, rather than a custom type, a list or a compiled type. Null is not.
        /// </summary>
        public static bool IsCustomPropertiesType(this ITypeReference typeReference)
        {
            return typeReference != null && typeReference.IsGenerated && !typeReference.IsEnumerable && !(typeReference is ICustomTypeReference);
        }

        /// <summary>
        /// Whether the type is a compiled class or struct with members of its own, rather than a
        /// primitive, string, date, enum or similar scalar.
        /// </summary>
        public static bool IsComplexCompiledType(this ITypeReference typeReference)
        {
            return typeReference.IsCompiled && typeReference.GetUnderlyingType().IsComplexType();
        }

        /// <summary>
        /// Whether a value of the type is made of fields that can be set one by one: a generated
        /// type or a complex compiled type, but not a list.
        /// </summary>
        public static bool IsEditableComplexType(this ITypeReference typeReference)
        {
            return !typeReference.IsEnumerable && (typeReference.IsGenerated || typeReference.IsComplexCompiledType());
        }

        /// <summary>
        /// Whether a value of the type may be null: any type but a compiled value type that is not
        /// nullable.
        /// </summary>
        public static bool AllowNullValue(this ITypeReference typeReference)
        {
            return !typeReference.IsCompiled || typeReference.GetUnderlyingType().AllowNullValue();
        }

        /// <summary>
        /// The value a new value of the type starts with: empty for a string, the default for a
        /// compiled value type, and null otherwise.
        /// </summary>
        public static object GetDefaultValue(this ITypeReference typeReference)
        {
            return typeReference.IsCompiled ? typeReference.GetUnderlyingType().GetDefaultValue() : null;
        }

        /// <summary>
        /// Whether the type is a compiled enum, giving the enum type.
        /// </summary>
        public static bool IsSimpleEnum(this ITypeReference typeReference, out Type enumType)
        {
            enumType = typeReference.IsCompiled && typeReference.GetUnderlyingType().IsEnum ? typeReference.GetUnderlyingType() : null;
            return enumType != null;
        }

        /// <summary>
        /// Whether the type is the compiled type T, or with <paramref name="allowNullable"/> also
        /// T?.
        /// </summary>
        public static bool IsCompiledType<T>(this ITypeReference typeReference, bool allowNullable = false)
        {
            if (!typeReference.IsCompiled)
                return false;

            var underlyingType = typeReference.GetUnderlyingType();
            return underlyingType == typeof(T) || (allowNullable && Nullable.GetUnderlyingType(underlyingType) == typeof(T));
        }

        /// <summary>
        /// Converts a value to the compiled type, throwing when it cannot; expressions and values
        /// of other types are returned unchanged.
        /// </summary>
        public static object ConvertValueToType(this ITypeReference typeReference, string name, object value)
        {
            // Expressions are evaluated later, so their result is converted then.
            if (value is IExpression || !typeReference.IsCompiled)
                return value;

            return typeReference.GetUnderlyingType().ConvertValue(name, value);
        }

        /// <summary>
        /// The name the designer shows for the type: the display name of the plugin type that
        /// declares it (lists and generics with their type argument), else the type's own name.
        /// </summary>
        public static string GetDisplayType(this ITypeReference typeReference, PluginManager pluginManager)
        {
            if (typeReference.IsList)
                return "List<" + typeReference.GetEnumerableContentType().GetDisplayType(pluginManager) + ">";

            if (typeReference.IsGenericType)
            {
                var genericTypeDefinition = typeReference.GetGenericTypeDefinition();
                var genericDescriptor = pluginManager.Types.FirstOrDefault(t => t.TypeReference.IsGenericType && t.TypeReference.GetGenericTypeDefinition().Equals(genericTypeDefinition));
                if (genericDescriptor != null)
                    return genericDescriptor.GetDisplayName() + "<" + typeReference.GetGenericArgument().GetDisplayType(pluginManager) + ">";
            }

            var descriptor = pluginManager.Types.FirstOrDefault(t => t.TypeReference.Equals(typeReference));
            return descriptor != null ? descriptor.GetDisplayName() : typeReference.Name;
        }
    }
}
