/*
 * A single-method interface that receives log text; file and no-op loggers implement it.
 */
namespace Lanmeno.Beltaro.Installation.CustomActions.DotNetRuntimeInstaller.Log
{
    public interface ILogger
    {
        void Log(string data);
    }
} 
