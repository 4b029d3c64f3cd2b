using System;
using System.Collections.ObjectModel;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.Beltaro.Runtime.Compiler
{
    /// <summary>
    /// Represents a collection of CustomType class definitions for code generation.
    /// </summary>
    internal class CustomTypeDefinitions : Collection<CustomTypeDefinition>
    {
        public CustomTypeDefinitions(string namespaceName)
        {
            if (string.IsNullOrEmpty(namespaceName))
                throw new ArgumentNullException(nameof(namespaceName));

            NamespaceName = namespaceName;
        }

        /// <summary>
        /// Gets the name of the project namespace that the custom type classes are to be a part of.
        /// </summary>
        public string NamespaceName { get; }

        /// <summary>
        /// Gets the name of the source code file to which these definitions should be emitted.
        /// </summary>
        public string CodeFileName => $"CustomTypes_{GetHashCode()}.cs";
    }
}
