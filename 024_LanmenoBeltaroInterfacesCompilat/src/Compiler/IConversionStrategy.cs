using System.Collections.Generic;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler
{
    /// <summary>
    /// Kind of step in a type path passed to the conversion strategy.
    /// </summary>
    public enum PathComponentType
    {
        Property,
        ListElement
    }

    /// <summary>
    /// The strategy when converting a Beltaro expression to a .NET expression.
    /// </summary>
    public interface IConversionStrategy
    {
        /// <summary>
        /// Rewrites an expression so its value converts to JSON, guided by the path of property and
        /// list element steps leading to its type.
        /// </summary>
        string ConvertToJson(string expression, IEnumerable<PathComponent> typePath);
    }
}
