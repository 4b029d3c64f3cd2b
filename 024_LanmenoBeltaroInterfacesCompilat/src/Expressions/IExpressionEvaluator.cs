/*
 * Asynchronously evaluates an expression with optional reference values keyed by string; the
 * evaluator is disposable, so its owner must dispose it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Expressions
{
    public interface IExpressionEvaluator : IDisposable
    {
        Task<IExpressionResult> EvaluateAsync(IDictionary<string, object> referenceValues = null, CancellationToken cancellationToken = default);
    }
}
