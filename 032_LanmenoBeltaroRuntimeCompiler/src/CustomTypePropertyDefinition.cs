using System;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Compiler.Helpers;
using Lanmeno.Beltaro.Runtime.Compiler.Extensions;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Represents a CustomType class property definition for code generation.
    /// </summary>
    internal class CustomTypePropertyDefinition
    {
        public CustomTypePropertyDefinition(ITypeProperty property, string defaultValue, TypeResolver typeResolver, bool initializeGeneratedTypeProperties)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            if (typeResolver == null)
                throw new ArgumentNullException(nameof(typeResolver));

            IsList = property.TypeReference.IsList;
            TypeName = typeResolver.GetCodeTypeName(property.TypeReference);
            PropertyName = property.Name.CreateValidIdentifier();
            // Produces C# source text for the initial value, not the value itself.
            Value = property.TypeReference.CreateCodeValue(typeResolver, defaultValue, initializeGeneratedTypeProperties);
            CanRead = property.Access.HasFlag(AccessType.Read);
            CanWrite = property.Access.HasFlag(AccessType.Write);
            // A property that can be written but not read is rejected; a property that can do
            // neither passes.
            if (!CanRead && CanWrite)
                throw new NotSupportedException($@"Setter-only property ""{property.Name}"" is not supported.");
        }

        /// <summary>
        /// Gets a value indicating whether the property is a list.
        /// </summary>
        public bool IsList { get; }

        /// <summary>
        /// Gets the name of the property type in generated code.
        /// </summary>
        public string TypeName { get; }

        /// <summary>
        /// Gets the name of the corresponding property in generated code.
        /// </summary>
        public string PropertyName { get; }

        /// <summary>
        /// Gets the C# code that returns the properties default value.
        /// </summary>
        public string Value { get; }

        /// <summary>
        /// Gets a value indicating whether the property can be read.
        /// </summary>
        public bool CanRead { get; }

        /// <summary>
        /// Gets a value indicating whether the property can be written.
        /// </summary>
        public bool CanWrite { get; }
    }
}
