using System.Diagnostics;

namespace Lanmeno.Beltaro.Convert.Api.Logging
{
    /// <summary>
    /// Receives the conversion's log messages.
    /// </summary>
    public interface ILogger : IDisposable
    {
        void Log(string message, TraceLevel level);
    }
}
