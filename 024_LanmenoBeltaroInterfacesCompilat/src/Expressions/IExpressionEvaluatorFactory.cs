using System.Runtime.Loader;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Expressions;

/// <summary>
/// Provides services for the creation of <see cref="IExpressionEvaluator"/> instances.
/// </summary>
public interface IExpressionEvaluatorFactory
{
    /// <summary>
    /// Creates a new <see cref="IExpressionEvaluator"/> instance capable of evaluating the given <see cref="IParsedExpressionInfo"/> instance.
    /// </summary>
    /// <param name="parsedExpressionInfo">Information about the parsed expression to be evaluated.</param>
    IExpressionEvaluator Create(IParsedExpressionInfo parsedExpressionInfo);

    /// <summary>
    /// Creates a new <see cref="IExpressionEvaluator"/> instance capable of evaluating the given <see cref="IParsedExpressionInfo"/> instance
    /// using the given assembly <see cref="AssemblyLoadContext"/>.
    /// </summary>
    /// <param name="parsedExpressionInfo">Information about the parsed expression to be evaluated.</param>
    /// <param name="loadContext">The <see cref="AssemblyLoadContext"/> from which to load dependency assemblies.</param>
    IExpressionEvaluator Create(IParsedExpressionInfo parsedExpressionInfo, AssemblyLoadContext loadContext) =>
        Create(parsedExpressionInfo);
}
