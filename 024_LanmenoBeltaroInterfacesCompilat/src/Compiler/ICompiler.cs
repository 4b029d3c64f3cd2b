/*
 * Compiles a whole solution, or one process or service by identifier, from compiler parameters,
 * each returning a string.
 */
using System.Reflection.Emit;

namespace Lanmeno.Beltaro.Interfaces.Compilation.Compiler
{
    public interface ICompiler
    {
        string CompileSolution(CompilerParams compilerParams);

        string CompileProcess(string processId, CompilerParams compilerParams);

        string CompileService(string serviceId, CompilerParams compilerParams);
    }
}
