using Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.Expressions
{
    /// <summary>
    /// Converts an expression's value to its JSON text in the generated code. The code stands in
    /// a hole of an interpolated string, so it is in brackets: a ":" there would start a format.
    /// </summary>
    internal sealed class JsonConversionStrategy : IConversionStrategy
    {
        public string ConvertToJson(string expression, IEnumerable<PathComponent> typePath) =>
            $"(global::System.Text.Json.JsonSerializer.Serialize({expression}))";
    }
}
