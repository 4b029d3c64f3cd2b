/*
 * Parses expression text against the references currently in scope, yielding parsed expression
 * info.
 */
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Expressions
{
    public interface IExpressionParser
    {
        IParsedExpressionInfo Parse(string expression, IReadOnlyList<IReferenceExpressionData> referencesInScope);
    }
}
