/*
 * CommandLineUtils binds the arguments to Executor's options and returns OnExecute's result as the
 * exit code.
 */
using McMaster.Extensions.CommandLineUtils;

namespace Lanmeno.Beltaro.Convert.Process;

internal class Program
{
    private static int Main(string[] args)
    {
        return CommandLineApplication.Execute<Executor>(args);
    }
}
