using System.CodeDom;

namespace Lanmeno.Beltaro.Plugin.Compiler
{
    /// <summary>
    /// Represents a code parameter declaration
    /// </summary>
    public class CodeParameterDeclarationWrapper : CodeParameterDeclarationExpression
    {
        /// <summary>
        /// Gets or sets the name of the property that this parameter represents
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the type name of the property that this parameter represents
        /// </summary>
        public string PropertyTypeName { get; set; }

        /// <summary>
        /// Gets or sets the value of the property that this parameter represents
        /// </summary>
        public object PropertyValue { get; set; }
    }
}
