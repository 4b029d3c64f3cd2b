using System;

namespace Lanmeno.Beltaro.Runtime.SDK
{
    /// <summary>
    /// Represents a process parameter or a sub-parameter of a process parameter
    /// </summary>
    [Serializable]
    public class ParameterDescriptor
    {
        /// <summary>
        /// Gets or sets the name of the parameter
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the compiled name of the parameter
        /// </summary>
        public string CompiledName { get; set; }

        /// <summary>
        /// Gets or sets the name of the type of the parameter
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// Gets or sets the compiled name of the type of the parameter
        /// </summary>
        public string CompiledTypeName { get; set; }

        /// <summary>
        /// Gets or sets the default value of the parameter
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets the list of sub-parameters for the parameter
        /// </summary>
        public ParameterDescriptor[] Parameters { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating whether the parameter is of a custom type (i.e. has
        /// sub-parameters)
        /// </summary>
        public bool IsCustom { get; set; }

        /// <summary>
        /// Gets or sets a boolean indicating whether the parameter is a collection
        /// </summary>
        public bool IsCollection { get; set; }
    }
}
