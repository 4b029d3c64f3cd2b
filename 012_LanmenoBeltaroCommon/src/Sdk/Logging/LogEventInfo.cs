namespace Lanmeno.Beltaro.Common.Sdk.Logging
{
    /// <summary>
    /// Contains information about a single logging event.
    /// </summary>
    /// <param name="LoggerName">The name of the logger that originated this log event.</param>
    /// <param name="Message">The message that was logged.</param>
    public sealed record LogEventInfo(string LoggerName, string Message);
}
