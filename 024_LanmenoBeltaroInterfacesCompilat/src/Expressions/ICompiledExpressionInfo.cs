/*
 * Reports one expression compilation: whether it succeeded, the compiled text or an error message,
 * and the resulting type.
 */
using System;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Expressions
{
    public interface ICompiledExpressionInfo
    {
        bool IsSuccess { get; }

        string CompiledExpression { get; }

        string ErrorMessage { get; }

        ITypeReference Type { get; }
    }
}
