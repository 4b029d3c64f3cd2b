/*
 * Contract for expressions that produce compiled expression text from resolved references, scoped
 * data read on demand and a conversion strategy.
 */
using Lanmeno.Beltaro.Interfaces.Compilation.Compiler;

namespace Lanmeno.Beltaro.Domain
{
    public interface ICompilableExpression
    {
        string GetCompiledExpression(
            string[] resolvedReferences, Func<ScopedData> getScopedData, IConversionStrategy conversionStrategy);
    }
}
