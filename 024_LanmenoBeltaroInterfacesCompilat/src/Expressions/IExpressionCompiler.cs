/*
 * Compiles an already parsed expression asynchronously into compilation info; cancellation is
 * optional and defaults to none.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Expressions
{
    public interface IExpressionCompiler
    {
        Task<ICompiledExpressionInfo> CompileAsync(IParsedExpressionInfo parsedExpressionInfo, CancellationToken cancellationToken = default);
    }
}
