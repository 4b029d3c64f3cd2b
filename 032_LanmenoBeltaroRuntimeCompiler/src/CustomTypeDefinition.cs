/*
 * Checks a generated, non-list type reference and turns it into a class name, an XML root name and
 * property definitions for code generation. Custom type references must be valid and pass each
 * property's default value along. Other references build their properties from GetProperties with
 * no default value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Represents a CustomType class definition for code generation.
    /// </summary>
    internal class CustomTypeDefinition
    {
        public CustomTypeDefinition(string className, ITypeReference typeReference, TypeResolver typeResolver, bool initializeGeneratedTypeProperties)
        {
            if (string.IsNullOrEmpty(className))
                throw new ArgumentNullException("className");
            ClassName = className;

            if (typeReference == null)
                throw new ArgumentNullException("typeReference");
            // Compiled types and lists are rejected with NotSupportedException, so callers must
            // pass only generated, single-valued types.
            if (typeReference.IsCompiled || typeReference.IsList)
                throw new NotSupportedException("Reference must be a generated type that is not a list.");

            if (typeResolver == null)
                throw new ArgumentNullException("typeResolver");

            XmlRootName = typeReference.Name;

            var domainType = typeReference as CustomTypeReference;
            if (domainType != null)
            {
                if (!domainType.IsValid)
                    throw new Exception($"Reference to CustomType \"{domainType.Name}\" is not valid.");

                // Select is deferred, so new property definitions are built, and their constructor
                // exceptions such as the setter-only check are thrown, each time Properties is
                // enumerated rather than when this constructor runs.
                Properties = domainType.Properties.Select(p => new CustomTypePropertyDefinition(p, p.DefaultValue, typeResolver, initializeGeneratedTypeProperties));
            }
            else
                Properties = typeReference.GetProperties().Select(p => new CustomTypePropertyDefinition(p, null, typeResolver, initializeGeneratedTypeProperties));
        }

        /// <summary>
        /// Gets or sets the class definition name.
        /// </summary>
        public string ClassName { get; }

        /// <summary>
        /// Gets the name of the custom type.
        /// </summary>
        public string XmlRootName { get; }

        /// <summary>
        /// Gets definitions for the properties of the custom type.
        /// </summary>
        public IEnumerable<CustomTypePropertyDefinition> Properties { get; }
    }
}
