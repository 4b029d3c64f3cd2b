/*
 * A logger that discards every message; it is used when no log path is given.
 */
namespace Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Log
{
    public class NullLogger : ILogger
    {
        public void Log(string data)
        {
            // No-op
        }
    }
} 
