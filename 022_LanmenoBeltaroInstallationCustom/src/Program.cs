/*
 * Runs the runtime manager and turns its result into the process exit code: 0 on success, 1 on
 * failure.
 */
namespace Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller
{
    using Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Log;

    public class Program
    {
        private const int Success = 0;

        private const int Error = 1;

        public static int Main(string[] args)
        {
            // The first argument, if there is one, is the log file path; without it, log messages
            // are discarded.
            var logger = LoggerFactory.Create(args.Length > 0 ? args[0] : null);
            return RuntimeManager.ManageRuntimes(logger) ? Success : Error;
        }
    }
} 
