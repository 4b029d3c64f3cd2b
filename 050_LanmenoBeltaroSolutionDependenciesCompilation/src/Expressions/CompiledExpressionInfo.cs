/*
 * Holds what ExpressionCompiler returns: success, the compiled text, and either the error messages
 * or the value's type.
 */
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.Expressions
{
    internal sealed record CompiledExpressionInfo(
        bool IsSuccess,
        string CompiledExpression,
        string ErrorMessage,
        ITypeReference Type) : ICompiledExpressionInfo;
}
