using Lanmeno.Beltaro.Interfaces.Compilation.Expressions;

namespace Lanmeno.Beltaro.SolutionDependencies.Compilation.Expressions
{
    /// <summary>
    /// Creates evaluators that work out an expression's value from values given for its
    /// references (the designer's expression tester).
    /// </summary>
    public sealed class ExpressionEvaluatorFactory : IExpressionEvaluatorFactory
    {
        public IExpressionEvaluator Create(IParsedExpressionInfo parsedExpressionInfo) => new ExpressionEvaluator(parsedExpressionInfo);
    }
}
