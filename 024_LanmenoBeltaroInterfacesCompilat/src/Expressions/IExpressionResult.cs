/*
 * Holds one evaluation result object; it is disposable, so callers dispose it after use.
 */
using System;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Expressions
{
    public interface IExpressionResult : IDisposable
    {
        object Result { get; }
    }
}
