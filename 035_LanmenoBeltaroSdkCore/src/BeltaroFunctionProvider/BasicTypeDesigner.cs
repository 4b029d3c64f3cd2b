using System;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.Core.BeltaroProperties;

namespace Lanmeno.Beltaro.Sdk.Core.BeltaroFunctionProvider
{
    class BasicTypeDesigner : FunctionDesigner
    {
        /// <summary>
        /// Initializes a new instance of <see cref="BasicTypeDesigner"/> when
        /// using the specified result type.
        /// </summary>
        /// <param name="result">
        /// The result type for the function being designed.
        /// </param>
        /// <param name="context">
        /// Context object.
        /// </param>
        public BasicTypeDesigner(ITypeReference result, IFunctionDesignerContext context)
            : base(context)
        {
            // The Value property is dynamic, so it accepts expressions as well as a literal
            // default.
            Properties.Add(Context.CreateProperty("Value", result, ValueUseOption.Dynamic, GetDefaultValue(result)));

            // Descriptions are added after the property exists, since the lookup by key throws
            // otherwise.
            AddPropertyAttributes();

            Result = result;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="BasicTypeDesigner"/> when
        /// using the supplied <paramref name="data"/>.
        /// </summary>
        /// <param name="data">
        /// Function data.
        /// </param>
        /// <param name="context">
        /// Context object.
        /// </param>
        public BasicTypeDesigner(IFunctionData data, IFunctionDesignerContext context)
            : base(data, context)
        {
            // Properties come from the supplied data here, so the Value property must be present
            // in it.
            AddPropertyAttributes();
        }

        private void AddPropertyAttributes()
        {
            Properties["Value"].Description = "The value assigned to the variable on creation.";
        }

        static object GetDefaultValue(ITypeReference typeReference)
        {
            // A null type reference gives no default.
            if (typeReference == null) return null;

            // Lists default to an empty JSON-style array text and generated types to an empty
            // object text, checked before the underlying type is read.
            if (typeReference.IsList) return "[]";
            if (typeReference.IsGenerated) return "{}";
            var type = typeReference.GetUnderlyingType();
            if (type == typeof(string)) return string.Empty;
            // Any type not excluded as simple, including other structs, defaults to the empty
            // object text rather than a boxed instance.
            if (IsComplexType(type)) return "{}";
            // Remaining value types, such as int, enums and nullables, get a default instance; for
            // Nullable<T> this yields null.
            if (type.IsValueType) return Activator.CreateInstance(type);
            return null;
        }

        private static bool IsComplexType(Type type)
        {
            // A null type is treated as not complex.
            return type != null
                && !type.IsPrimitive
                && !type.IsEnum
                && type != typeof(decimal)
                && type != typeof(string)
                && type != typeof(DateTime)
                && type != typeof(DateTimeOffset)
                && type != typeof(object)
                && type != typeof(Guid)
                && !IsNullableType(type);
        }

        private static bool IsNullableType(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }
    }
}
