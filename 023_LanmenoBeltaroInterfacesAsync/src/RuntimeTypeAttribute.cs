using System;

namespace Lanmeno.Beltaro.Interfaces.Async
{
    /// <summary>
    /// Maps an interface to a runtime type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class RuntimeTypeAttribute : Attribute
    {
        /// <summary>
        /// RuntimeTypeAttribute constructor.
        /// </summary>
        /// <param name="codeTypeName">The name of the .NET type that should be used to represent the interface at runtime.</param>
        /// <param name="assemblyName">The name of the .NET assembly that contains the represented .NET type.</param>
        public RuntimeTypeAttribute(string codeTypeName, string assemblyName)
        {
            // Both names are stored as given and never checked here; a misspelt type or assembly
            // name only fails when the type is later resolved from them.
            CodeTypeName = codeTypeName;
            // The type name and assembly name are stored separately, and both are needed to name
            // the type, so they must be kept in step when either changes.
            AssemblyName = assemblyName;
        }

        /// <summary>
        /// Gets the name of the .NET type that should be used to represent the interface at runtime.
        /// </summary>
        public string CodeTypeName { get; }

        /// <summary>
        /// Gets the name of the .NET assembly that contains the represented .NET type.
        /// </summary>
        public string AssemblyName { get; }
    }
}
