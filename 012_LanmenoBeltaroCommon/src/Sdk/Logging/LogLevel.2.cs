/*
 * Severity levels from Trace up to Fatal; Off comes first and is the zero default.
 */
namespace Lanmeno.Beltaro.Common.SDK.Logging
{
    public enum LogLevel
    {
        Off,
        Trace,
        Information,
        Warning,
        Error,
        Fatal
    };
}
