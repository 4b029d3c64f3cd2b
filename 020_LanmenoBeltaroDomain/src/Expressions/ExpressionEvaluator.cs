/*
 * Wraps one expression string: the constructor parses it once against the scoped data's
 * references, and that parse result serves validity checks, reference listing and evaluation. An
 * evaluator is created from the parse result on the first evaluation and then reused. Dispose
 * releases it, so a later evaluation builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;

namespace Lanmeno.Beltaro.Domain.Expressions
{
    public sealed class ExpressionEvaluator : IDisposable
    {
        private readonly IParsedExpressionInfo parsedExpression;
        private IExpressionEvaluator evaluator;

        public ExpressionEvaluator(string expression, ScopedData scopedData)
        {
            // Parsing happens here, so syntax and reference errors are already known before
            // CanEvaluate is called.
            parsedExpression = Resolver.Get<IExpressionParser>().Parse(expression, (IReadOnlyList<IReferenceExpressionData>)scopedData.References.ToImmutableArray<IReference>());
        }

        public void Dispose()
        {
            evaluator?.Dispose();
            // Clearing the field lets Dispose run more than once and lets EvaluateAsync build a
            // fresh evaluator afterwards.
            evaluator = null;
        }

        public bool CanEvaluate(out bool syntaxValid, out bool referencesValid)
        {
            syntaxValid = parsedExpression.IsSyntaxValid;
            referencesValid = parsedExpression.IsReferencesValid;

            // Both out values are always set, so a caller can tell which check failed.
            return syntaxValid && referencesValid;
        }

        public IEnumerable<IReference> GetUniqueReferences()
        {
            return parsedExpression.References.Cast<IReference>().GetUniqueOrdered(false);
        }

        public async Task<IExpressionResult> EvaluateAsync(IDictionary<string, object> referenceValues = null,
            CancellationToken cancellationToken = default)
        {
            // The evaluator is built only on the first call, from the parse result fixed at
            // construction.
            if (evaluator == null)
            {
                evaluator = Resolver.Get<IExpressionEvaluatorFactory>().Create(parsedExpression);
            }

            return await evaluator.EvaluateAsync(referenceValues, cancellationToken).ConfigureAwait(false);
        }
    }
}
