/*
 * Picks a logger from a path: a file logger when the path is non-empty, otherwise a no-op logger.
 */
namespace Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Log
{
    public static class LoggerFactory
    {
        public static ILogger Create(string filePath)
        {
            return !string.IsNullOrEmpty(filePath) ? (ILogger) new FileLogger(filePath) : new NullLogger();
        }
    }
} 
