namespace Lanmeno.Beltaro.Common.Sdk.Logging
{
    /// <summary>
    /// Represents a log event.
    /// </summary>
    /// <param name="Description">The log description.</param>
    /// <param name="DateTime">The date and time that the event was logged.</param>
    /// <param name="Level">The log event level.</param>
    public sealed record LogEntry(string Description, DateTime DateTime, LogLevel Level);
}
